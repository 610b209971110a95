/*
 * Point helpers. GetOffsetPoint offsets a copy because Point is a struct, and DistanceTo is
 * Euclidean, so (0,0) to (3,4) gives 5.
 */
using System;
using System.Windows;

namespace LORRAVIA
{
	public static class WindowsPointExtension
	{
		public static Point GetOffsetPoint(this Point pt, double offsetX, double offsetY) { pt.Offset(offsetX, offsetY); return pt; }

		public static double DistanceTo(this Point pt, Point pt2) { return Math.Sqrt(Math.Pow(pt2.X - pt.X, 2) + Math.Pow(pt2.Y - pt.Y, 2)); }
	}
}
