/*
 * Whether a dialog can be resized, together with its width and height.
 */
namespace LORRAVIA.CommonCode
{
    public interface IResizableDialogViewModel
    {
        bool isResizable { get; }

        double DialogWidth { get; }
        
        double DialogHeight { get; }
    }
}
