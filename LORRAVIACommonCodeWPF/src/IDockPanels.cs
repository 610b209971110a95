using DevExpress.Xpf.Docking;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// The main window's docking area, into which DialogService.ShowPanel docks panels: its
    /// layout manager and the document group the panels are docked against. Either may be null
    /// while the window has no docking area, and then no panel is shown.
    /// </summary>
    public interface IDockPanels
    {
        DockLayoutManager? GetDockLayoutManager();

        DocumentGroup? GetDocumentGroup();
    }
}
