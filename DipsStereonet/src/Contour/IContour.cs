/*
 * Contract for evaluating a contour's density at one orientation.
 */
using DipsData.BearingData;

namespace DipsStereonet.Contour;

public interface IContour
{
    double ComputeQueryPoint(TrendPlunge queryPoint);
}
