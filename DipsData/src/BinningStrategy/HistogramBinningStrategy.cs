/*
 * Splits a numeric interval into equal-width bins, either linearly or in log10 space. It maps
 * values to bin indices, and indices back to bin centres and bounds. When logarithmic is set, Min
 * and Max hold the log10 of the given limits, so all arithmetic happens on logged values and
 * results are converted back with 10^x.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.BinningStrategy
{
    public class HistogramBinningStrategy : IBinningStrategy<double, int>
    {
        public readonly double Min;
        public readonly double Max;
        private double _range;
        private double _binSize;
        protected int _numBins;
        private bool _logarithmic;
        
        public HistogramBinningStrategy(double min, double max, int numBins, bool logarithmic = false)
        {
            _logarithmic = logarithmic;
            if (_logarithmic && min <= 0)
            {
                throw new ArgumentOutOfRangeException($"Minimum histogram value must be > 0 for logarithmic scale.");
            }
            Min = _logarithmic ? Math.Log10(min) : min;
            Max = _logarithmic ? Math.Log10(max) : max;
            _numBins = numBins;
            _range = Max - Min;
            // Example: min 0, max 10 and 5 bins give a bin size of 2.
            _binSize = _range / _numBins;
        }

        public int GetBin(double val)
        {
            if (_logarithmic && val <= 0)
            {
                throw new ArgumentOutOfRangeException($"Histogram value must be > 0 for logarithmic scale.");
            }
            val = _logarithmic ? Math.Log10(val) : val;
            if (val < Min)
            {
                throw new ArgumentOutOfRangeException($"Histogram value must be >= minimum.");
            }
            if (val > Max)
            {
                throw new ArgumentOutOfRangeException($"Histogram value must be <= maximum.");
            }
            
            // With that example, 3 gives (3 - 0) / 2 = 1.5, which truncates to bin 1, and 10 maps
            // to bin 4.
            return (val == Max) ? _numBins - 1 : (int)((val - Min) / _binSize); // check done because when val == max, numBins is returned which is 1 too high.
        }

        public double GetBinValue(int binIndex)
        {
            // Returns the bin centre. For example, logarithmic with min 1, max 1000 and 3 bins
            // gives bin 1 a centre of 10^1.5, about 31.6.
            double binValue = Min + (binIndex + 0.5) * _binSize;
            return _logarithmic ? Math.Pow(10, binValue) : binValue;
        }

        public (double min, double max) GetBinRange(int binIndex)
        {
            double minValue = Min + binIndex * _binSize;
            double maxValue = Min + (binIndex + 1) * _binSize;
            return _logarithmic ? (Math.Pow(10, minValue), Math.Pow(10, maxValue)) : (minValue, maxValue);
        }

        public IEnumerable<int> GetAllBins() => Enumerable.Range(0, _numBins);

        public int GetBinCount() => _numBins;
    }
}
