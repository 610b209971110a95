namespace DipsProject.ViewModels.BaecherDFNWizard;

/// <summary>
/// The entry of the preview-results set combo that stands for the whole DFN rather than one of
/// its sets; there is one, compared by reference.
/// </summary>
public sealed class WholeDfnPreviewComboItem
{
    public static WholeDfnPreviewComboItem Instance { get; } = new();

    private WholeDfnPreviewComboItem()
    {
    }

    /// <summary>The text the combo shows for this entry.</summary>
    public override string ToString() => "Whole DFN";
}
