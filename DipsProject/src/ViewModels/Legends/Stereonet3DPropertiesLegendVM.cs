/*
 * Builds the 3D stereonet property legend from the same inputs as the base class, and lists only
 * the five base rows in PropertyVMs, in the order added, without the hemisphere and projection
 * rows that the 2D legend has.
 */
using DipsAPI;
using IxroLia;
using DipsProject.ViewModels.Legends;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.Legends;

public class Stereonet3DPropertiesLegendVM : BaseStereonetPropertiesLegendVM
{
    public Stereonet3DPropertiesLegendVM(DynamicValue<eVectorMode> vectorMode, DynamicValue<(int, int)> vectorCount, DynamicValue<bool> isWeighted, DynamicValue<bool> hasIntersections, DynamicValue<eIntersectionType> intersectionType, DynamicValue<int> intersectionCount, DynamicValue<double> minimumBiasAngleDegrees) : base(vectorMode, vectorCount, isWeighted, hasIntersections, intersectionType, intersectionCount, minimumBiasAngleDegrees)
    {
        PropertyVMs.Add(_vectorMode);
        PropertyVMs.Add(_vectorCount);
        PropertyVMs.Add(_weighting);
        PropertyVMs.Add(_intersectionMode);
        PropertyVMs.Add(_intersectionCount);
    }
}
