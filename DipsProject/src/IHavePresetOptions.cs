namespace DipsProject;

/// <summary>
/// A view whose settings can be read and replaced as a preset of type T.
/// </summary>
public interface IHavePresetOptions<T>
{
    T PresetOptions { get; set; }
}
