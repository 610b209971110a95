using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

/// <summary>
/// A temporary entity that the user places or edits by drawing on the view.
/// </summary>
public interface IGraphicallyEditableObject : IVisibilityObject
{
    eEntityMode EntityMode { get; set; }
}
