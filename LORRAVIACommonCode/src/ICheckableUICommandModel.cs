/*
 * Adds a settable checked state to a UI command model.
 */
namespace LORRAVIA.CommonCode
{
    public interface ICheckableUICommandModel : IUICommandModel
    {
        bool IsChecked { get; set; }
    }
}
