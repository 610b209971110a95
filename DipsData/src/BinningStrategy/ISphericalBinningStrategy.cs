/*
 * Binning for trend/plunge data that adds bin centers, bin outline polygons and threshold contour
 * polygons built from per-bin values.
 */
using DipsData.BearingData;

namespace DipsData.BinningStrategy;

public interface ISphericalBinningStrategy<TBin> : IBinningStrategy<TrendPlunge, TBin> {
    TrendPlunge GetBinCenter(TBin bin);
    IList<TrendPlunge> GetBinPolygon(TBin bin);
    IList<IList<TrendPlunge>> GenerateContourPolygons(double threshold, IDictionary<TBin, double> binValues);
}
