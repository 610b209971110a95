/*
 * Computes a weight for a disc of given radius sampled by a cylindrical traverse of given radius.
 * The weight is the reciprocal of a factor F that depends on the plane radius a, the traverse
 * radius c and the angle α between the traverse axis and the pole. A zero traverse radius falls
 * back to the Terzaghi linear weight. An ellipse-perimeter estimate L feeds all three F cases, and
 * the third case adds two Simpson-rule integrals.
 */
using DipsData.BearingData;
using MathNet.Numerics;

namespace DipsData.TraverseData;

public static class MauldonWeighting
{
    /// <summary>
    ///     Richards et al. 2023 Eq 3)
    /// </summary>
    public static double ComputeWeightLinear(
        double minBiasAngle,
        Linear traverseOrientation,
        TrendPlunge poleOrientation,
        double planeRadius,
        double traverseRadius)
    {
        // The plane radius is a divisor in every F case, so zero or negative values are rejected.
        if (planeRadius <= 0.0)
        {
            throw new ArgumentException("Plane radius must be > 0.");
        }

        if (traverseRadius == 0)
        {
            return TerzaghiWeighting.ComputeWeightLinear(minBiasAngle, traverseOrientation, poleOrientation);
        }

        var traverseUnit = traverseOrientation.GetVector3D();
        var poleUnit = poleOrientation.GetVector3D();
        if (poleOrientation.Plunge < 0)
        {
            poleUnit = -1 * poleUnit;
        }

        // Gives |cos α|, a value between 0 and 1.
        var cosAlpha = Math.Abs(traverseUnit.Dot(poleUnit));
        // L is computed from the unclamped cosine, so the minimum bias clamp below affects only
        // the case choice and the F formulas.
        var L = computeApproximateBoreholeLength(planeRadius, cosAlpha);
        // The bias angle is in radians. The cosine is floored at sin(θc), so with θc = 0.1745 a
        // cosine of 0.05 becomes about 0.174.
        var cosTha_c = Math.Sin(minBiasAngle);
        if (cosAlpha < cosTha_c)
        {
            cosAlpha = cosTha_c;
        }

        //case a >= c
        if (planeRadius >= traverseRadius)
        {
            return 1 / computeF_Case1(planeRadius, traverseRadius, cosAlpha, L);
        }

        //case a < c and a < c cos alpha
        if (planeRadius < (traverseRadius * cosAlpha))
        {
            // Case 2 applies only when a < c·cos α, which also implies a < c.
            return 1 / computeF_Case2(planeRadius, L);
        }

        //case a < c and a >= c cos alpha
        return 1 / computeF_Case3(planeRadius, traverseRadius, cosAlpha, L);
    }

    /// <summary>
    ///     Measure Point Location Probability in Quantitative Rock Joint Surveys. Richards, Latham, et al.,2023
    ///     https://onepetro.org/ISRM/proceedings/ISRM16ROKPROK/21794/D041S068R005
    ///     The length of the borehole is approximated as the length of an ellipse.
    /// </summary>
    private static double computeApproximateBoreholeLength(double a, double cosAlpha)
    {
        // Gives 2πa (the circle's circumference) when cos α = 1 and √2·πa when cos α = 0.
        return Math.Sqrt(2) * Constants.Pi * a * Math.Sqrt(1 + (cosAlpha * cosAlpha));
    }

    /// <summary>
    ///     Richards  et al. 2023 Eqn 4
    /// </summary>
    private static double computeF_Case1(double a, double c, double cosAlpha, double l)
    {
        return ((Constants.Pi * a * a * cosAlpha) + (c * l) + (Constants.Pi * c * c))
            / (Constants.Pi * (a + c) * (a + c));
    }

    /// <summary>
    ///     Richards et al. 2023 Eqn 5c
    /// </summary>
    private static double computeF_Case2(double a, double l)
    {
        // When cos α = 1, L is 2πa, so F is 1 and the weight is 1.
        return l / (2 * Constants.Pi * a);
    }

    /// <summary>
    ///     Richards et al. 2023 Eqn 5
    /// </summary>
    private static double computeF_Case3(double a, double c, double cosAlpha, double l,
        int numPartitionForNumericalIntegration = 1000)
    {
        var b = a * cosAlpha;
        // With b = 0, the Eo integrand would divide by zero at t = 0, so a closed form is used
        // instead. The clamp above makes b zero only when the bias angle is 0.
        if (b == 0)
        {
            return (4 * a * c + (Constants.Pi * c * c) - (2 * c * c * Math.Acos(a / c)) +
                    (2 * a * Math.Sqrt((c * c) - (a * a))))
                   / (4 * Constants.Pi * a * c);
        }

        // x is the upper limit of both integrals and also enters El. The acos argument has to lie
        // in [−1, 1], or x becomes NaN.
        var x = 0.5 * Math.Acos(((a * a * a * a) + (a * a * b * b) - (2 * b * b * c * c)) / (a * a * ((a * a) - (b * b))));

        var ek = getEk();
        var el = getEl();
        var em = getEm();
        var eo = getEo();
        return ((Constants.Pi * a * b) +
                (c * l) +
                (Constants.Pi * c * c) -
                ek -
                el +
                em +
                eo) / (4 * Constants.Pi * a * c);

        //inline functions
        //3.1.10
        double getEk()
        {
            // Like x, this acos yields NaN if its argument leaves [−1, 1], and the NaN then
            // carries into F.
            return c * c *
                   Math.Acos(((2 * a * a * a * a) - (c * c * ((a * a) + (b * b)))) / (c * c * ((a * a) - (b * b))));
        }

        //(3.1.11)
        double getEl()
        {
            return 2 * a * b * x;
        }

        //(3.1.12)
        double getEm()
        {
            Func<double, double> integrand = t =>
            {
                var sinT = Math.Sin(t);
                var cosT = Math.Cos(t);
                return Math.Sqrt((a * a * sinT * sinT) + (b * b * cosT * cosT));
            };
            // Composite Simpson's rule over [0, x], with 1000 partitions by default.
            return 2 * c * MathNet.Numerics.Integration.SimpsonRule.IntegrateComposite(integrand, 0, x,
                numPartitionForNumericalIntegration);
        }

        double getEo()
        {
            Func<double, double> integrand = t =>
            {
                var sinT = Math.Sin(t);
                var cosT = Math.Cos(t);
                return 1.0 / Math.Pow((a * a * sinT * sinT) + (b * b * cosT * cosT), 1.5);
            };
            // Integrates (a²sin²t + b²cos²t)^(−3/2) over the same interval and partition count as
            // Em.
            return 2 * a * a * b * b * c *
                   MathNet.Numerics.Integration.SimpsonRule.IntegrateComposite(integrand, 0, x,
                       numPartitionForNumericalIntegration);
        }
    }
}
