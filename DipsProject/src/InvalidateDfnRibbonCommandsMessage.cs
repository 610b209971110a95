using DipsProject.ViewModels.EntityViewModels;

namespace DipsProject
{
    /// <summary> Message to the dfnRibbon view model to invalidate commands after a dialog is shown in the dfn tab (entity collection/tab page changes). </summary>
    public record InvalidateDfnRibbonCommandsMessage()
    {
    }
}
