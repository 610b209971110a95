namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// What a drawn entity is doing: resting, being placed for the first time, or being edited.
/// </summary>
public enum eEntityMode
{
    Idle,
    Add,
    Edit
}
