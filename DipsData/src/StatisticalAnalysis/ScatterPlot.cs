/*
 * Holds (x, y, count) points and fits a straight line with MathNet. Each point is expanded into
 * count copies, so the third item acts as an integer weight. The correlation is reported as the
 * square root of R² between fitted and observed y.
 */
using MathNet.Numerics;

namespace DipsData.StatisticalAnalysis
{
    public class ScatterPlot
    {
        readonly (double, double, double)[] _data;

        public ScatterPlot(IEnumerable<(double, double, double)> data)
        {
            // The data is copied to an array once, so later changes to the source sequence are not
            // seen.
            _data = data.ToArray();

        }

        public void GetLinearRegression(bool origin,
            out (double, double) regression, out double correlationCoefficient)
        {
            regression = GetLinearRegression(_data, origin);
            correlationCoefficient = GetCorrelationCoefficient(_data, regression);
        }

        public IList<(double, double)> GetScatterXYData()
        {
            return _data.Select(x => (x.Item1, x.Item2)).ToList();
        }

        public static (double, double) GetLinearRegression((double, double, double)[] data,
            bool origin = false)
        {
            // The cast truncates counts, so 2.7 becomes 2. A count of 0 drops the point, and a
            // negative count makes Enumerable.Repeat throw.
            double[] xData = data.SelectMany(x => Enumerable.Repeat(x.Item1, (int)x.Item3)).ToArray();
            double[] yData = data.SelectMany(x => Enumerable.Repeat(x.Item2, (int)x.Item3)).ToArray();

            // The result is (intercept, slope). With origin set, the intercept is forced to 0 and
            // only the slope is fitted.
            return origin ? (0, MathNet.Numerics.Fit.LineThroughOrigin(xData, yData)) : MathNet.Numerics.Fit.Line(xData, yData);
        }

        public static Func<double, double> GetRegressionLineFunctionYFromX((double, double) regression)
        {
            // Item1 is the intercept and Item2 is the slope.
            return xVal => regression.Item1 + (regression.Item2 * xVal);
        }

        public static double GetCorrelationCoefficient((double, double, double)[] data,
            (double, double) regression)
        {
            double[] predicted = data.SelectMany(x => Enumerable.Repeat(GetRegressionLineFunctionYFromX(regression).Invoke(x.Item1), (int)x.Item3)).ToArray();
            double[] observed = data.SelectMany(x => Enumerable.Repeat(x.Item2, (int)x.Item3)).ToArray();
            // The square root discards the sign, so a falling line still gives a non-negative
            // coefficient.
            return Math.Sqrt(GoodnessOfFit.RSquared(predicted, observed));
        }
    }
}
