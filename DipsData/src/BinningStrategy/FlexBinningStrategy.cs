/*
 * Implements the binning interface by forwarding each member to a delegate supplied at
 * construction, so a binning scheme can be defined inline from four functions.
 */
using System;
using System.Collections.Generic;

namespace DipsData.BinningStrategy
{
    public class FlexBinningStrategy<TDataValue, TBin> : IBinningStrategy<TDataValue, TBin>
    {
        private readonly Func<TDataValue, TBin> _getBinFunc;
        private readonly Func<TBin, TDataValue> _getBinValueFunc;
        private readonly Func<IEnumerable<TBin>> _getAllBinsFunc;
        private readonly Func<int> _getBinCountFunc;

        public FlexBinningStrategy(Func<TDataValue, TBin> getBinFunc,
            Func<TBin, TDataValue> getBinValueFunc, Func<IEnumerable<TBin>> getAllBinsFunc, Func<int> getBinCountFunc)
        {
            _getBinFunc = getBinFunc;
            _getBinValueFunc = getBinValueFunc;
            _getAllBinsFunc = getAllBinsFunc;
            _getBinCountFunc = getBinCountFunc;
        }

        /// <summary>
        /// The delegates are stored without checks and run on every call. GetBinCount and
        /// GetAllBins therefore return whatever the supplied functions produce at that moment.
        /// </summary>
        public TBin GetBin(TDataValue val) => _getBinFunc.Invoke(val);

        public TDataValue GetBinValue(TBin bin) => _getBinValueFunc.Invoke(bin);

        public IEnumerable<TBin> GetAllBins() => _getAllBinsFunc.Invoke();

        public int GetBinCount() => _getBinCountFunc.Invoke();
    }
}
