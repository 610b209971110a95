namespace DipsProject;

/// <summary>
/// A chart that can overlay the distribution fitted to its input data.
/// </summary>
public interface IInputDistribution
{
    bool ShowInputDistribution { get; set; }

    void ShowFilterDistributionsDialog();
}
