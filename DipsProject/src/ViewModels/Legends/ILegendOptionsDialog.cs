namespace DipsProject.ViewModels.Legends;

/// <summary>
/// The dialog that chooses which legends a view shows; each legend is named by its title.
/// </summary>
public interface ILegendOptionsDialog
{
    bool GetLegendPreference(string legendTitle);

    void SetLegendPreference(string legendTitle, bool value);
}
