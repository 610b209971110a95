namespace DipsProject.ViewModels.BaecherDFNWizard;

/// <summary>
/// The glyph a DFN set's section shows for its data entry: complete, in error, or still to fill in.
/// </summary>
public enum StochasticSetStatusGlyph
{
    BlueCircle,
    GreenCheck,
    RedExclamation,
}
