/*
 * Adds hover notifications with mouse coordinates and tooltip text to selectable views.
 */
namespace Stereonet3D;

public interface IHoverableEntity3DView : ISelectableEntity3DView
{
    void OnEntityHovered(bool isHovered, int mouseX, int mouseY);

    string BuildTooltipText();
}
