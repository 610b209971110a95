/*
 * Numerically integrates 1/sqrt(1−x²−y²) over regions bounded by m_s1 and m_s2 by nesting one
 * quadrature inside another: the outer qgaus samples x, and each sample runs an inner qgaus over y
 * that reads that x back from m_xsav.
 */
using System;

namespace DipsData.FeatureAnalysis
{
    class GaussLegendraIntegration
    {
        private enum eFNtype
        {
            FN_F1,
            FN_F2,
            FN_F3
        };
        /// <summary>
        /// Five positive nodes paired with the weights below, each used at both xm+dx and xm−dx;
        /// the weights sum to about 1, so integrating the constant 1 over [0,2] gives xm=1, xr=1
        /// and a result of about 2.
        /// </summary>
        private static double[] x = new double[] { 0.1488743389, 0.4333953941,
                                            0.6794095682, 0.8650633666,
                                            0.9739065285 };
        private static double[] w = new  double[]
        {         0.2955242247, 0.2692667193,
                  0.2190863625, 0.1494513491,
                  0.0666713443 };
        public double m_s1;
        public double m_s2;

        private double m_xsav;

        /// <summary>
        /// Sets m_s1 to the upper x limit, then covers y from 0 up to the line y=(m_s2/m_s1)·x;
        /// m_s2 must already be set.
        /// </summary>
        public double quad2d(double x1, double x2)
        {
            m_s1 = x2;
            return qgaus(eFNtype.FN_F1, x1, x2);
        }

        /// <summary>
        /// Covers y from that line up to m_s2 and reads m_s1 unchanged; with x1=0 and x2=m_s1 the
        /// two calls together span the rectangle [0,m_s1]×[0,m_s2].
        /// </summary>
        public double quad2da(double x1, double x2)
        {
            return qgaus(eFNtype.FN_F3, x1, x2);
        }



        private double qgaus(eFNtype fn_type, double a, double b)
        {
            double f1(double x)
            {
                m_xsav = x;  //This will be the fixed x for the quad
                return qgaus(eFNtype.FN_F2, yy1(x), yy2(x));
            }

            double f2(double y)
            {
                return integrand(m_xsav, y);
            }

            double f3(double x)
            {
                m_xsav = x;  //This will be the fixed x for the quad
                return qgaus(eFNtype.FN_F2, yy3(x), yy4(x));
            }

            double yy1(double x)
            {
                return 0.0 * x;
            }

            double yy2(double x)
            {
                return m_s2 / m_s1 * x;
            }

            double integrand(double x, double y)
            {
                // Only finite where x²+y²<1.
                return 1.0 / Math.Sqrt(1.0 - x * x - y * y);
            }

            double yy3(double x)
            {
                return m_s2 / m_s1 * x;
            }

            double yy4(double x) { return m_s2 + 0.0 * x; }
            int j;
            double xm, xr;
            double s = 0.0;
            xm = 0.5 * (b + a);
            xr = 0.5 * (b - a);
            double dx;
            for (j = 0; j < 5; j++)
            {
                dx = xr * x[j];
                switch (fn_type)
                {
                    case eFNtype.FN_F1:
                        s += w[j] * (f1(xm + dx) + f1(xm - dx));
                        break;
                    case eFNtype.FN_F2:
                        s += w[j] * (f2(xm + dx) + f2(xm - dx));
                        break;
                    case eFNtype.FN_F3:
                        s += w[j] * (f3(xm + dx) + f3(xm - dx));
                        break;
                }
            }
            return s *= xr;
        }
    }

}
