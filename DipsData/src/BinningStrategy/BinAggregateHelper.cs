/*
 * Folds a set of (data value, contribution) pairs into one aggregate per bin, then turns those
 * aggregates back into x/y pairs. BuildBins asks the binning strategy for each data value's bin
 * index and combines the contribution into that slot. GetXYData pairs each slot with the
 * strategy's representative value for that index, so both calls must use the same strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.BinningStrategy
{
    public static class BinAggregateHelper
    {
        public static IList<TAggregateBinValue> BuildBins<TDataValue, TAggregateBinValue>(
            IEnumerable<(TDataValue dataValue, TAggregateBinValue binValue)> dataSet,
            IBinningStrategy<TDataValue, int> binningStrategy, TAggregateBinValue defaultValue,
            Func<TAggregateBinValue, TAggregateBinValue, TAggregateBinValue> aggregateFunc)
        {
            // Every bin starts at defaultValue, so bins that receive no data keep it. For example,
            // a count histogram uses 0 with (a, b) => a + b.
            List<TAggregateBinValue> binValues =
                Enumerable.Repeat(defaultValue, binningStrategy.GetBinCount()).ToList();

            foreach ((TDataValue dataValue, TAggregateBinValue newBinVal) in dataSet)
            {
                int targetBinIndex = binningStrategy.GetBin(dataValue);
                // A bin index outside 0 to count - 1 makes the list indexer throw
                // ArgumentOutOfRangeException.
                binValues[targetBinIndex] = aggregateFunc.Invoke(binValues[targetBinIndex], newBinVal);
            }

            return binValues;
        }

        public static IList<(TDataValue xData, TAggregateBinValue yData)> GetXYData<TDataValue, TAggregateBinValue>(this IList<TAggregateBinValue> allBinQuantities, IBinningStrategy<TDataValue, int> binningStrategy)
        {
            List<(TDataValue xData, TAggregateBinValue yData)> windowXYData =
                new List<(TDataValue xData, TAggregateBinValue yData)>(allBinQuantities.Count);
            for (int i = 0; i < allBinQuantities.Count; i++)
            {
                windowXYData.Add((binningStrategy.GetBinValue(i), allBinQuantities[i]));
            }

            return windowXYData;
        }
    }
}
