/*
 * Splits the full circle into equal angular bins counted from a start angle, maps an angle to its
 * bin index, and maps an index back to its bin's middle angle.
 */
namespace DipsData.BinningStrategy;

public class RadialHistogramBinningStrategy : IBinningStrategy<FPAngle, int>
{
    protected FPAngle _startBinAngle;
    protected int _numBins;
    protected FPAngle _binSize;

    public RadialHistogramBinningStrategy(FPAngle startBinAngle, int numBins = 36)
    {
        _startBinAngle = startBinAngle;
        _numBins = numBins;
        _binSize = FPAngle.CreateFromRadians(Constants.TWO_PI / _numBins);
    }

    public int GetBin(FPAngle angle)
    {
        // The int cast truncates toward zero. With start 5 and 36 bins of 10 degrees each, angle
        // 27 gives 22 / 10, so bin 2.
        return (int)((angle - _startBinAngle + FPAngle.ANGLE_360) % FPAngle.ANGLE_360 / _binSize);
    }

    public FPAngle GetBinValue(int binIndex) => (_startBinAngle + (binIndex + 0.5) * _binSize) % FPAngle.ANGLE_360;

    public IEnumerable<int> GetAllBins() => Enumerable.Range(0, _numBins);

    public int GetBinCount() => _numBins;
}
