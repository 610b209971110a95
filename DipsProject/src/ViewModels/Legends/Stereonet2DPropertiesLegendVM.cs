/*
 * Extends the base stereonet property legend with hemisphere and projection rows. The constructor
 * passes the shared inputs to the base class, then adds the five base rows and its own two rows to
 * PropertyVMs. It also attaches trackers that write the display name of each new hemisphere or
 * projection option into the matching row.
 */
using DipsAPI;
using DipsProject.ViewModels.Legends;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.Legends;

public class Stereonet2DPropertiesLegendVM : BaseStereonetPropertiesLegendVM
{

    private readonly DynamicValueTracker<eHemisphereDrawOption> hemishpereTracker;
    private readonly DynamicValueTracker<eProjectionMethodDrawOption> projectionTracker;

    private PropertyItemVM _hemisphere = new PropertyItemVM("Hemisphere", "");
    private PropertyItemVM _projection = new PropertyItemVM("Projection", "");

    public Stereonet2DPropertiesLegendVM(DynamicValue<eVectorMode> vectorMode, DynamicValue<(int, int)> vectorCount, DynamicValue<bool> isWeighted, DynamicValue<bool> hasIntersections, DynamicValue<eIntersectionType> intersectionType, DynamicValue<int> intersectionCount, DynamicValue<eHemisphereDrawOption> hemisphere, DynamicValue<eProjectionMethodDrawOption> projection, DynamicValue<double> minimumBiasAngleDegrees) : base(vectorMode, vectorCount, isWeighted, hasIntersections, intersectionType, intersectionCount, minimumBiasAngleDegrees)
    {
        // Rows sit in PropertyVMs in the order they are added: the five base rows first, then
        // hemisphere and projection.
        PropertyVMs.Add(_vectorMode);
        PropertyVMs.Add(_vectorCount);
        PropertyVMs.Add(_weighting);
        PropertyVMs.Add(_intersectionMode);
        PropertyVMs.Add(_intersectionCount);
        PropertyVMs.Add(_hemisphere);
        PropertyVMs.Add(_projection);

        hemishpereTracker = new DynamicValueTracker<eHemisphereDrawOption>(hemisphere, HandleHemisphereChanged);
        projectionTracker = new DynamicValueTracker<eProjectionMethodDrawOption>(projection, HandleProjectionChanged);
    }

    private void HandleHemisphereChanged(eHemisphereDrawOption hemisphere)
    {
        // The row shows the display name from the enum's view-model wrapper rather than the enum
        // member's name.
        _hemisphere.PropertyValue = EnumViewModel<eHemisphereDrawOption, HemisphereDrawOptionVM>.FromEnumValue(hemisphere).DisplayName;
    }

    private void HandleProjectionChanged(eProjectionMethodDrawOption projection)
    {
        _projection.PropertyValue = EnumViewModel<eProjectionMethodDrawOption, ProjectionMethodDrawOptionsVM>.FromEnumValue(projection).DisplayName;
    }

}
