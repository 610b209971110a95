/*
 * Immutable holder for contour level values, the minimum and maximum used for color interpolation,
 * and an upper range value.
 */
using System.Collections.Generic;
namespace DipsProject.ViewModels
{
	public readonly struct ContourLevels
	{
		/// <summary>
		/// The list is stored by reference, so its contents can still change even though the struct
		/// is readonly.
		/// </summary>
		public List<double> levelValues { get; }
		public double maxColorInterpolationValue { get; }
		public double minColorInterpolationValue { get; }
		public double upperRangeValue { get; }

		public ContourLevels(List<double> levelValues, double minColorInterpolationValue, double maxColorInterpolationValue, double upperRangeValue)
		{
			this.levelValues					= levelValues;
			this.maxColorInterpolationValue		= maxColorInterpolationValue;
			this.minColorInterpolationValue		= minColorInterpolationValue;
			this.upperRangeValue				= upperRangeValue;
		}
	}
}
