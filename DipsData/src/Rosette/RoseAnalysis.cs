/*
 * Builds a rose-diagram histogram of apparent strike directions as seen along a sight line. For
 * each pole, ComputeApparentStrikeFrequencies first calls ComputeRotatedPole to move the pole into
 * a frame where the sight-line normal points straight down. It then calls ComputeApparentStrikes
 * to take the two directions 90° either side of the rotated trend. ComputeFrequency then decides
 * whether the pole counts, based on whether 90° minus the rotated plunge falls in the inclusive
 * radian window [_minAngle, _maxAngle]. Bin placement and the start strike and bin count come from
 * the base binning class.
 */
using DipsData.BearingData;
using DipsData.BinningStrategy;
using DipsData.PoleData;

namespace DipsData.Rosette
{
    public class RoseAnalysis : RadialHistogramBinningStrategy
    {
        private TrendPlunge _sightLineNormal;
        private double _minAngle;
        private double _maxAngle;

        /// <summary>
        /// startBinStrike is taken in radians and converted to an FPAngle for the base class; the
        /// angle window is also in radians.
        /// </summary>
        public RoseAnalysis(TrendPlunge sightLineNormal,
            double minAngle, double maxAngle,
            double startBinStrike = 0, int numBins = 36)
            : base(FPAngle.CreateFromRadians(startBinStrike), numBins)
        {
            _sightLineNormal = sightLineNormal;
            _minAngle = minAngle;
            _maxAngle = maxAngle;
        }

        /// <summary>
        /// Both apparent strikes of a pole get the same frequency, but totalQuantity adds it only
        /// once, so the bin values sum to twice totalQuantity. An empty pole list gives all-zero
        /// bins and a total of 0. The result pairs each bin's angle in radians with its summed
        /// frequency.
        /// </summary>
        public IList<(double, double)> ComputeApparentStrikeFrequencies(IEnumerable<Pole> poleList,
            bool weighted, out double totalQuantity)
        {
            var bins = new double[_numBins];

            totalQuantity = 0;

            foreach (var pole in poleList)
            {
                var rotatedPole = ComputeRotatedPole(pole);

                ComputeApparentStrikes(rotatedPole, out FPAngle apparentStrikeL, out FPAngle apparentStrikeR);
                // The quantity comes from the original pole, while the window test uses the
                // rotated pole's plunge.
                var freq = this.ComputeFrequency(pole.GetQuantity(weighted), rotatedPole);

                bins[GetBin(apparentStrikeL)] += freq;
                bins[GetBin(apparentStrikeR)] += freq;
                totalQuantity += freq;
            }

            return bins.GetXYData(this).Select(x => (x.Item1.GetValueAsRadians(false), x.Item2)).ToList();
        }

        /// <summary>
        /// The window is inclusive at both ends. For example, with a window of 0 to π/6, a rotated
        /// plunge of π/2 gives 0 and counts; a plunge of 0 gives π/2 and returns 0.
        /// </summary>
        public double ComputeFrequency(double quantity, TrendPlunge rotatedPole)
        {
            //  both left and right are used for apparent strike
            if ((Math.PI / 2.0) - rotatedPole.Plunge >= _minAngle && (Math.PI / 2.0) - rotatedPole.Plunge <= _maxAngle)
            {
                return quantity;
            }
            return 0;
        }

        public TrendPlunge ComputeRotatedPole(Pole pole)
        {
            // A vertical sight-line normal is only accepted with trend 0, because its trend would
            // otherwise define no distinct rotation.
            if (_sightLineNormal.PlungeBearing == PlungeBearing.ANGLE_90 && _sightLineNormal.TrendBearing != TrendBearing.ANGLE_0)
            {
                throw new ArgumentException("Sightline Trend must be 0 when Slightline Plunge is 90 degrees.");
            }

            TrendPlunge rotatedPole = pole.GetPoleBearing();

            // A sight-line normal plunging π/2 or more leaves the pole unrotated apart from the
            // final range normalisation.
            if (_sightLineNormal.Plunge < Math.PI / 2.0)
            {
                var rotatedSightLineNormal = _sightLineNormal;
                var newSightLineNormalTrend = rotatedSightLineNormal.TrendBearing - TrendBearing.ANGLE_90; // Rotate by 90 degrees
                // Wraps a negative trend back into range. For example, a trend of 30° minus 90°
                // gives -60°, which becomes 300°.
                if (newSightLineNormalTrend < TrendBearing.ANGLE_0)
                {
                    newSightLineNormalTrend = TrendBearing.ANGLE_360 + newSightLineNormalTrend;
                }
                PlungeBearing plungeBearing = PlungeBearing.ANGLE_0;

                //Rotate pole by 180 degrees if sightline normal has negative plunge.

                if (rotatedSightLineNormal.Plunge < 0)
                {
                    // For a negatively plunging sight-line normal, the pole is first turned 180°
                    // about the horizontal axis at trend minus 90°. The later rotations then use
                    // the normalised sight-line normal.
                    rotatedPole = TrendPlunge.GetRotatedTrendPlunge(new TrendPlunge(newSightLineNormalTrend, plungeBearing), Math.PI, pole);
                    rotatedSightLineNormal = TrendPlunge.EnsureBearingValidRange(_sightLineNormal, false);
                }

                //Rotation axis trend is sightline normal trend - 90
                newSightLineNormalTrend = rotatedSightLineNormal.TrendBearing - TrendBearing.ANGLE_90; // Rotate by 90 degrees
                if (newSightLineNormalTrend < TrendBearing.ANGLE_0)
                {
                    newSightLineNormalTrend = TrendBearing.ANGLE_360 + newSightLineNormalTrend;
                }
                plungeBearing = PlungeBearing.ANGLE_0;

                //Rotate by 90 - sightline normal plunge
                var samRotVert = PlungeBearing.ANGLE_90 - rotatedSightLineNormal.PlungeBearing;
                //Rotate about the vertical axis by 360 - sightline normal trend
                var samRotDipDir = TrendBearing.ANGLE_360 - rotatedSightLineNormal.TrendBearing;

                // The pole is tilted by 90° minus the normal's plunge about the horizontal axis at
                // trend minus 90°. It is then spun by 360° minus the trend about the vertical
                // axis. For example, a trend of 30° and plunge of 20° give a 70° tilt about trend
                // 300°, then a 330° spin.
                rotatedPole = TrendPlunge.GetRotatedTrendPlunge(new TrendPlunge(newSightLineNormalTrend, plungeBearing), samRotVert.EquivalentAngle, rotatedPole);
                rotatedPole = TrendPlunge.GetRotatedTrendPlunge(new TrendPlunge(0, Math.PI / 2.0), samRotDipDir.EquivalentAngle, rotatedPole);
            }

            return TrendPlunge.EnsureBearingValidRange(rotatedPole, false);
        }

        public void ComputeApparentStrikes(TrendPlunge rotatedPole, out FPAngle apparentStrikeL, out FPAngle apparentStrikeR)
        {
            // The two apparent strikes lie on either side of the rotated trend. For example, a
            // trend of 350° gives 80° and 260° after the modulo.
            apparentStrikeL = (rotatedPole.TrendBearing.FPAngle + FPAngle.ANGLE_90) % FPAngle.ANGLE_360;
            apparentStrikeR = (rotatedPole.TrendBearing.FPAngle + FPAngle.ANGLE_270) % FPAngle.ANGLE_360;
        }
    }
}
