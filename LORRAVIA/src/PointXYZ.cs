/*
 * Extends PointXY with one public, mutable double field named Z.
 */
namespace LORRAVIA
{
    public class PointXYZ : PointXY
    {
        public double Z;
    }
}
