using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
/// A visibility object that sits in a group and is drawn only while its group is visible too.
/// </summary>
public interface IGroupableVisibilityObject : IVisibilityObject
{
    bool IsParentVisible { get; set; }
}
