using DipsAPI;
namespace DipsProject.ImportCSV
{
    /// <summary>
    /// A pseudo-template that appears in the template dropdown when no real templates exist.
    /// Used so the user can still start a "New file" import.
    /// It exists only in the view model and is never added to
    /// the project's <see cref="CSVTemplatesProvider"/>.
    /// </summary>
    internal class NoneTemplate : ProtoWithName<ImportCSVTemplate>
    {
        public NoneTemplate()
        {
            // Shown as the combobox label. A real template with the same name would match it when
            // templates are matched by name after management.
            Name = "<None>";
            // SpotMapping is the same type the settings page falls back to when a pending template
            // is cleared.
            Member = new ImportCSVTemplate { TraverseType = eOrientationDataType.SpotMapping };
        }
    }
}
