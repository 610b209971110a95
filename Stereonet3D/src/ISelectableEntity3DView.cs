/*
 * Groups selectable entities under one view, with a selection callback and its business object.
 */
namespace Stereonet3D;

public interface ISelectableEntity3DView
{
    IEnumerable<ISelectableEntity> GetSelectableEntities();

    void OnEntitySelected(bool isSelected);

    object BusinessEntity { get; }
}
