namespace DipsProject.ViewModels;

/// <summary>
/// An item listed and renamed by its name, such as a saved template.
/// </summary>
public interface IHaveName
{
    string Name { get; set; }

    /// <summary>
    /// The named object itself, such as the template.
    /// </summary>
    object Item { get; }
}
