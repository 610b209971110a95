using System;
using System.Collections.Generic;
using System.Linq;
using DipsData.BearingData;

namespace DipsData.BinningStrategy
{
    /// <summary>
    /// Binning strategy for polar data organized into trend and plunge bins.
    /// </summary>
    public class PolarBinningStrategy : ISphericalBinningStrategy<int>
    {
        /// <summary>
        /// Trend offset of the first trend bin's lower edge, in radians; all trend bins are
        /// measured from here.
        /// </summary>
        private double _startBinTrend;
        private int _numTrendBins;
        private int _numPlungeBins;
        private double _trendBinSize;
        private double _plungeBinSize;

        public PolarBinningStrategy(double startBinTrend, int numTrendBins = 360, int numPlungeBins = 90)
        {
            _startBinTrend = startBinTrend;
            _numTrendBins = numTrendBins;
            _numPlungeBins = numPlungeBins;
            // With the default 360 trend bins each bin spans 2π/360 radians, one degree.
            _trendBinSize = Constants.TWO_PI / _numTrendBins;
            // Plunge covers only 0 to π/2, so 90 plunge bins give one degree each.
            _plungeBinSize = Math.PI / (2 * _numPlungeBins);
        }
        public double StartBinTrend => _startBinTrend;
        public int NumTrendBins => _numTrendBins;
        public int NumPlungeBins => _numPlungeBins;

        /// <summary>
        /// Bin indices are trend-major: index = trendBin * NumPlungeBins + plungeBin, so with 90
        /// plunge bins, trend bin 2 and plunge bin 5 give 185.
        /// </summary>
        public int GetBin(TrendPlunge bearing)
        {
            // Get adjusted trend by subtracting start bin trend and normalizing to [0, TWO_PI]
            var adjustedTrend = ((bearing.TrendBearing.EquivalentAngle - _startBinTrend) % Constants.TWO_PI + Constants.TWO_PI) % Constants.TWO_PI;
            // The double modulo keeps adjustedTrend non-negative even when the trend is below the
            // start offset, so trendBin starts at zero.
            var trendBin = (int)(adjustedTrend / _trendBinSize);
            // Get plunge bin
            var plungeBin =
                bearing.PlungeBearing.EquivalentAngle >= Constants.PI_OVER_TWO ?
                _numPlungeBins - 1 : // Ensure plunge is not exactly at the edge of the last bin
                (int)(bearing.PlungeBearing.EquivalentAngle / _plungeBinSize);
            // A plunge of exactly π/2 would otherwise compute bin NumPlungeBins and spill into the
            // next trend bin's range, hence the clamp above.
            return trendBin * _numPlungeBins + plungeBin;
        }

        public IEnumerable<int> GetAllBins() => Enumerable.Range(0, _numTrendBins * _numPlungeBins);

        public TrendPlunge GetBinCenter(int binIndex)
        {
            // Get trend bin
            var trendBin = binIndex / _numPlungeBins;
            // Get plunge bin
            var plungeBin = binIndex % _numPlungeBins;
            // The trend of the centre is not wrapped, so with a non-zero start offset the last
            // bins can report a trend above 2π.
            return new TrendPlunge(
                _startBinTrend + (trendBin + 0.5) * _trendBinSize,
                (plungeBin + 0.5) * _plungeBinSize);
        }

        /// <summary>
        /// The representative value of a bin is its centre.
        /// </summary>
        public TrendPlunge GetBinValue(int binIndex) => GetBinCenter(binIndex);

        public int GetBinCount() => _numTrendBins * _numPlungeBins;

        public IList<TrendPlunge> GetBinPolygon(int binIndex)
        {
            var trendBin = binIndex / _numPlungeBins;
            var plungeBin = binIndex % _numPlungeBins;

            // The corners run around the bin cell: lower-plunge edge, higher-plunge edge, then the
            // next trend edge back down.
            var trend = _startBinTrend + trendBin * _trendBinSize;
            var plunge = plungeBin * _plungeBinSize;

            return new TrendPlunge[]
            {
                new TrendPlunge(trend, plunge),
                new TrendPlunge(trend, plunge + _plungeBinSize),
                new TrendPlunge(trend + _trendBinSize, plunge + _plungeBinSize),
                new TrendPlunge(trend + _trendBinSize, plunge)
            };
        }

        /// <summary>
        /// j starts at -1 so the first row of cells spans from the plunge-zero rim to the first bin
        /// row, with the rim given the lowest value.
        /// </summary>
        private IList<(TrendPlunge Start, TrendPlunge End)> GenerateContourSegments(double threshold,
            IDictionary<int, double> binValues)
        {
            var segments = new List<(TrendPlunge Start, TrendPlunge End)>();

            // Process each cell using the marching squares algorithm
            for (var i = 0; i < _numTrendBins; i++)
            for (var j = -1; j < _numPlungeBins - 1; j++)
            {
                // Trend wraps inside GetCellBinIndices, so the last column joins back to the first
                // and closes the ring.
                var cellSegments = ProcessMarchingSquare(i, j, threshold, binValues);
                segments.AddRange(cellSegments);
            }

            return segments;
        }

        /// <summary>
        /// Processes a single cell in the stereonet grid using the marching squares algorithm
        /// to determine contour lines that pass through it.
        /// </summary>
        /// <param name="i">The trend bin index.</param>
        /// <param name="j">The plunge bin index.</param>
        /// <param name="threshold">The threshold value for contouring.</param>
        /// <param name="binValues">Dictionary of bin values.</param>
        /// <returns>A collection of segment pairs (start and end points) representing contour line segments.</returns>
        private IEnumerable<(TrendPlunge Start, TrendPlunge End)> ProcessMarchingSquare(
            int i, int j, double threshold, IDictionary<int, double> binValues)
        {
            // Get the bin indices for the four corners of this cell
            var binIndices = GetCellBinIndices(i, j);

            // Get values for each corner
            var values = GetCellValues(binIndices, binValues);

            // Determine the marching squares case based on corner values
            var marchingSquareCase = DetermineMarchingSquareScenario(values, threshold);

            // If no contour lines pass through this cell, return empty collection
            if (marchingSquareCase == 0)
            {
                return Enumerable.Empty<(TrendPlunge Start, TrendPlunge End)>();
            }

            // Generate contour line segments for this cell
            return GenerateSegmentsForScenario(i, j, values, marchingSquareCase, threshold);
        }

        /// <summary>
        /// Gets the indices for the four corners of a cell in the stereonet grid.
        /// </summary>
        /// <param name="i">The trend bin index.</param>
        /// <param name="j">The plunge bin index.</param>
        /// <returns>A tuple containing the bin indices for the four corners of the cell.</returns>
        private (int bl, int tl, int br, int tr) GetCellBinIndices(int i, int j)
        {
            // Calculate indices for the four corners of this cell (accounting for wrap-around)
            var il = i;
            // The right column wraps to column 0 after the last trend bin.
            var ir = (i + 1) % _numTrendBins;

            // Handle plunge bounds - using -1 to indicate the center (0° plunge)
            var jb = j == -1 ? -1 : j;
            // For the cells this class builds, j + 1 is never -1, so jt is just j + 1; the clamp
            // below keeps it inside the grid.
            var jt = (j + 1) == -1 ? -1 : (j + 1);

            // Ensure we don't go beyond the bounds of the grid for non-center cells
            if (jt >= _numPlungeBins)
                jt = _numPlungeBins - 1;

            // Convert to bin indices
            var bl = jb == -1 ? -1 : il * _numPlungeBins + jb;
            var tl = jb == -1 ? -1 : ir * _numPlungeBins + jb;
            var br = jt == -1 ? -1 : il * _numPlungeBins + jt;
            var tr = jt == -1 ? -1 : ir * _numPlungeBins + jt;

            return (bl, tl, br, tr);
        }

        /// <summary>
        /// Gets the values for each corner of a cell using the provided bin indices.
        /// </summary>
        /// <param name="binIndices">Tuple containing bin indices for the four corners.</param>
        /// <param name="binValues">Dictionary of bin values.</param>
        /// <returns>A tuple containing the values for the four corners of the cell.</returns>
        private (double bl, double tl, double br, double tr) GetCellValues(
            (int bl, int tl, int br, int tr) binIndices,
            IDictionary<int, double> binValues)
        {
            // Get values for each corner
            var b_left = GetBinValue(binIndices.bl, binValues);
            var t_left = GetBinValue(binIndices.tl, binValues);
            var b_right = GetBinValue(binIndices.br, binValues);
            var t_right = GetBinValue(binIndices.tr, binValues);

            return (b_left, t_left, b_right, t_right);
        }
        /// <summary>
        /// Gets the value for a bin, returning the minimum value for the center or for missing bins.
        /// </summary>
        private static double GetBinValue(int binIndex, IDictionary<int, double> binValues)
        {
            if (binIndex == -1)
            {
                // double.MinValue is below any finite threshold, so rim corners and missing or NaN
                // bins always count as outside the contour.
                return double.MinValue;
            }

            if (!binValues.TryGetValue(binIndex, out var value) || double.IsNaN(value))
            {
                // This should not happen if there is data
                return double.MinValue;
            }

            return value;
        }

        /// <summary>
        /// Determines the marching squares scenario based on the threshold crossing patterns.
        /// </summary>
        /// <param name="values">Tuple containing the four corner values.</param>
        /// <param name="threshold">The threshold value for contouring.</param>
        /// <returns>The marching squares scenario (0-15).</returns>
        private int DetermineMarchingSquareScenario(
            (double bl, double tl, double br, double tr) values,
            double threshold)
        {
            // Corner bits: 1 bottom-left, 2 top-left, 4 top-right, 8 bottom-right; each case and
            // its complement (case 15 minus it) give the same segment.
            var marchingSquareCase = 0;
            // Set bit flags for each corner that is at or above threshold
            if (values.bl >= threshold) marchingSquareCase |= 1;    // bottom-left
            if (values.tl >= threshold) marchingSquareCase |= 2;    // top-left
            if (values.tr >= threshold) marchingSquareCase |= 4;    // top-right
            if (values.br >= threshold) marchingSquareCase |= 8;    // bottom-right

            return marchingSquareCase;
        }

        /// <summary>
        /// Generates contour segments based on the determined marching squares scenario.
        /// </summary>
        /// <param name="i">The trend bin index.</param>
        /// <param name="j">The plunge bin index.</param>
        /// <param name="values">Tuple containing the four corner values.</param>
        /// <param name="scenario">The marching squares scenario (1-14).</param>
        /// <param name="threshold">The threshold value for contouring.</param>
        /// <returns>Array of segment pairs (start and end points) representing contour line segments.</returns>
        private ValueTuple<TrendPlunge, TrendPlunge>[] GenerateSegmentsForScenario(
            int i, int j,
            (double bl, double tl, double br, double tr) values,
            int scenario,
            double threshold)
        {
            // Calculate cell dimensions
            var trendL = _startBinTrend + i * _trendBinSize;
            // trendL and trendR are wrapped once below so they stay inside [0, 2π) at the seam;
            // LinearInterpolation then takes the short way across it.
            var trendR = _startBinTrend + (i + 1) * _trendBinSize;
            // The named plunge values are swapped against the corner names: plungeTop is the lower
            // plunge j and plungeBottom is j + 1.
            var plungeTop = j * _plungeBinSize;
            var plungeBottom = (j + 1) * _plungeBinSize;

            // Normalize trend values
            if (trendR >= Constants.TWO_PI)
            {
                trendR -= Constants.TWO_PI;
            }
            if (trendL >= Constants.TWO_PI)
            {
                trendL -= Constants.TWO_PI;
            }

            // Compute points for linear interpolations
            var p_b_left = (trend: trendL, plunge: plungeTop);      // bottom-left
            // The cell's corner names do not match plain left/right: the "left"/"right" pair is
            // the plunge row and "bottom"/"top" is the trend column.
            var p_t_left = (trend: trendR, plunge: plungeTop);      // top-left
            var p_b_right = (trend: trendL, plunge: plungeBottom);  // bottom-right
            var p_t_right = (trend: trendR, plunge: plungeBottom);  // top-right

            switch (scenario)
            {
                case 1:
                case 14:    // Bottom-Left corner is connected to the below
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_t_left.trend, p_t_left.plunge,
                            values.bl, values.tl, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_b_right.trend, p_b_right.plunge,
                            values.bl, values.br, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                case 2:
                case 13:    // Top-Left corner is connected to the below
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_t_left.trend, p_t_left.plunge,
                            values.bl, values.tl, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_t_left.trend, p_t_left.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.tl, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                case 4:     // Top-Right corner is connected to the below
                case 11:
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_t_left.trend, p_t_left.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.tl, values.tr, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_b_right.trend, p_b_right.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.br, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                case 7:     // Bottom-Right corner is connected to the below
                case 8:
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_b_right.trend, p_b_right.plunge,
                            values.bl, values.br, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_b_right.trend, p_b_right.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.br, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                case 3:     // Left edge-Right edge
                case 12:
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_b_right.trend, p_b_right.plunge,
                            values.bl, values.br, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_t_left.trend, p_t_left.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.tl, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                case 6:     // Top edge-Bottom edge
                case 9:     // Return the single segment around the threshold
                    {
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_t_left.trend, p_t_left.plunge,
                            values.bl, values.tl, threshold);

                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_b_right.trend, p_b_right.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.br, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            )
                        ];
                    }
                // Saddle cases keep two separate segments; this does not check the cell's centre
                // value to pick which way the saddle connects.
                case 5:     // Saddle-1-Saddle-2
                    {
                        // Return both segments
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_t_left.trend, p_t_left.plunge,
                            values.bl, values.tl, threshold);
                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_t_left.trend, p_t_left.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.tl, values.tr, threshold);

                        var (l2_TrendStart, l2_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_b_right.trend, p_b_right.plunge,
                            values.bl, values.br, threshold);
                        var (l2_TrendEnd, l2_PlungeEnd) = LinearInterpolation(
                            p_b_right.trend, p_b_right.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.br, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            ),
                            (
                                new TrendPlunge(l2_TrendStart, l2_PlungeStart),
                                new TrendPlunge(l2_TrendEnd, l2_PlungeEnd)
                            )
                        ];
                    }
                case 10:    // Saddle-2-Saddle-2
                    {
                        // Return both segments
                        var (l1_TrendStart, l1_PlungeStart) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_t_left.trend, p_t_left.plunge,
                            values.bl, values.tl, threshold);
                        var (l1_TrendEnd, l1_PlungeEnd) = LinearInterpolation(
                            p_b_left.trend, p_b_left.plunge,
                            p_b_right.trend, p_b_right.plunge,
                            values.bl, values.br, threshold);

                        var (l2_TrendStart, l2_PlungeStart) = LinearInterpolation(
                            p_t_left.trend, p_t_left.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.tl, values.tr, threshold);
                        var (l2_TrendEnd, l2_PlungeEnd) = LinearInterpolation(
                            p_b_right.trend, p_b_right.plunge,
                            p_t_right.trend, p_t_right.plunge,
                            values.br, values.tr, threshold);

                        return
                        [
                            (
                                new TrendPlunge(l1_TrendStart, l1_PlungeStart),
                                new TrendPlunge(l1_TrendEnd, l1_PlungeEnd)
                            ),
                            (
                                new TrendPlunge(l2_TrendStart, l2_PlungeStart),
                                new TrendPlunge(l2_TrendEnd, l2_PlungeEnd)
                            )
                        ];
                    }
                // Cases 0 and 15 have no crossing; case 0 is already filtered by the caller.
                default:
                    return Array.Empty<ValueTuple<TrendPlunge, TrendPlunge>>();
            }
        }

        /// <summary>
        /// Polygons are closed loops built from the segments; open chains are dropped.
        /// </summary>
        public IList<IList<TrendPlunge>> GenerateContourPolygons(double threshold, IDictionary<int, double> binValues)
        {
            var segments = GenerateContourSegments(threshold, binValues);
            // Now join the segments into polygons
            var polygons = this.JoinSegmentsToPolygons(segments);
            return polygons;
        }

        /// <summary>
        /// Performs linear interpolation to find a point along the contour where the value equals the threshold.
        /// </summary>
        private (double trend, double plunge) LinearInterpolation(
            double startTrend, double startPlunge,
            double endTrend, double endPlunge,
            double startValue, double endValue,
            double thresholdValue, double epsilon = 0.0)
        {
            // Protect against division by zero
            if (Math.Abs(startValue - endValue) < epsilon)
            {
                // With the default epsilon of 0 this guard never fires, so equal values give t as
                // NaN or infinity.
                return (startTrend, startPlunge);
            }

            // t is the fraction of the edge where the value reaches the threshold; values 2 and 6
            // with threshold 3 give t = 0.25.
            var t = (thresholdValue - startValue) / (endValue - startValue);

            // Handle trend interpolation to ensure proper shortest path (for circular data)
            var trendDiff = endTrend - startTrend;
            // A trend step over π means the edge crosses the seam; for example trends 6.2 and 0.05
            // become a step of about +0.13, not -6.15.
            if (Math.Abs(trendDiff) > Math.PI)
            {
                // Take the shorter path around the circle
                trendDiff = trendDiff > 0 ? trendDiff - Constants.TWO_PI : trendDiff + Constants.TWO_PI;
            }

            // The result can sit just outside [0, 2π) after a seam crossing; it is not wrapped
            // here.
            var trend = startTrend + t * trendDiff;
            var plunge = startPlunge + t * (endPlunge - startPlunge);

            return (trend, plunge);
        }

        /// <summary>
        /// Joins segments to form complete polygons.
        /// </summary>
        private IList<IList<TrendPlunge>> JoinSegmentsToPolygons(IList<(TrendPlunge Start, TrendPlunge End)> segments)
        {
            // Create a collection to store completed polygons
            var polygons = new List<IList<TrendPlunge>>();

            // Create a HashSet to track which segments have been used
            var usedSegments = new HashSet<int>();

            // Create an efficient index to look up segments by their endpoint
            var endpointIndex = new Dictionary<TrendPlunge, List<int>>();

            // Helper method to remove a segment from the endpoint index
            void RemoveSegmentFromIndex(int segmentIndex)
            {
                // A segment whose start equals its end appears twice in one list; Remove takes out
                // only one entry per call.
                var segment = segments[segmentIndex];

                if (endpointIndex.TryGetValue(segment.Start, out var startList))
                {
                    startList.Remove(segmentIndex);
                    if (startList.Count == 0)
                        endpointIndex.Remove(segment.Start);
                }

                if (endpointIndex.TryGetValue(segment.End, out var endList))
                {
                    endList.Remove(segmentIndex);
                    if (endList.Count == 0)
                        endpointIndex.Remove(segment.End);
                }
            }

            // Build the endpoint index - maps each endpoint to the segments that contain it
            for (var i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];

                // Add start point to index
                if (!endpointIndex.TryGetValue(segment.Start, out var startList))
                {
                    startList = new List<int>();
                    endpointIndex[segment.Start] = startList;
                }

                startList.Add(i);

                // Add end point to index
                if (!endpointIndex.TryGetValue(segment.End, out var endList))
                {
                    endList = new List<int>();
                    endpointIndex[segment.End] = endList;
                }

                endList.Add(i);
            }

            // Process segments until we've used them all
            for (var i = 0; i < segments.Count; i++)
            {
                // Each segment is used once; every unused segment starts a new chain.
                if (usedSegments.Contains(i))
                    continue;

                // Start a new polygon
                var segment = segments[i];
                var currentPolygon = new List<TrendPlunge> { segment.Start, segment.End };
                usedSegments.Add(i);
                RemoveSegmentFromIndex(i);

                var polygonComplete = false;

                // Continue adding segments to this polygon until it's complete
                while (!polygonComplete)
                {
                    // Each pass adds at most one segment; the loop stops when neither end can be
                    // extended.
                    polygonComplete = true; // Set to false only if we find a new segment to add

                    // Try to extend from the end of the current polygon
                    var lastPoint = currentPolygon[^1];

                    if (endpointIndex.TryGetValue(lastPoint, out var endSegments))
                    {
                        // Create a copy since we'll be modifying the collection while iterating
                        var endSegmentsCopy = new List<int>(endSegments);

                        foreach (var segmentIndex in endSegmentsCopy)
                        {
                            if (usedSegments.Contains(segmentIndex))
                                continue;

                            var nextSegment = segments[segmentIndex];

                            if (lastPoint.Equals(nextSegment.Start))
                            {
                                currentPolygon.Add(nextSegment.End);
                                usedSegments.Add(segmentIndex);
                                RemoveSegmentFromIndex(segmentIndex);
                                polygonComplete = false;
                                break;
                            }
                            else if (lastPoint.Equals(nextSegment.End))
                            {
                                currentPolygon.Add(nextSegment.Start);
                                usedSegments.Add(segmentIndex);
                                RemoveSegmentFromIndex(segmentIndex);
                                polygonComplete = false;
                                break;
                            }
                        }
                    }

                    // If we couldn't extend from the end, try to extend from the start
                    if (polygonComplete)
                    {
                        var firstPoint = currentPolygon[0];

                        if (endpointIndex.TryGetValue(firstPoint, out var startSegments))
                        {
                            // Create a copy since we'll be modifying the collection while iterating
                            var startSegmentsCopy = new List<int>(startSegments);

                            foreach (var segmentIndex in startSegmentsCopy)
                            {
                                if (usedSegments.Contains(segmentIndex))
                                    continue;

                                var prevSegment = segments[segmentIndex];

                                if (firstPoint.Equals(prevSegment.Start))
                                {
                                    currentPolygon.Insert(0, prevSegment.End);
                                    usedSegments.Add(segmentIndex);
                                    RemoveSegmentFromIndex(segmentIndex);
                                    polygonComplete = false;
                                    break;
                                }
                                else if (firstPoint.Equals(prevSegment.End))
                                {
                                    currentPolygon.Insert(0, prevSegment.Start);
                                    usedSegments.Add(segmentIndex);
                                    RemoveSegmentFromIndex(segmentIndex);
                                    polygonComplete = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Only add valid polygons (at least 3 points)
                if (currentPolygon.Count > 2 &&
                    currentPolygon[0].Equals(currentPolygon[^1]))
                {
                    polygons.Add(currentPolygon);
                }
            }

            return polygons;
        }
    }
}
