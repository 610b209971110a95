/*
 * Maps data values to bins and back, and lists and counts all bins.
 */
namespace DipsData.BinningStrategy;

public interface IBinningStrategy<TDataValue, TBin> {
        TBin GetBin(TDataValue dataVal);

        TDataValue GetBinValue(TBin bin);

        IEnumerable<TBin> GetAllBins();

        int GetBinCount();
}
