/*
 * Wraps chart points as argument/value pairs readable through IHaveArgumentValue, one class with a
 * text argument and one with a numeric argument. Each class's static CreateList walks the
 * provider's filtered processed poles once, in order, pairing the column's value for each pole
 * with that pole's quantity, weighted or not as asked.
 */
using CSharpFunctionalExtensions;
using DipsStereonet;
using LORRAVIA.Charting;

namespace DipsProject
{
    public class ChartData : IHaveArgumentValue
    {
        public ChartData(string a, double v)
        {
            Argument = a;
            Value = v;
        }

        public string Argument { get; set; }

        public double Value { get; set; }

        // IHaveArgumentValue
        public object GetArgument() => Argument;
        public object GetValue() => Value;

        public static void CreateList(bool applyWeighting, IProvideProcessedDipsData dataProvider, StringIfyingColumnVM column, out List<(string, double)> stringList)
        {
            stringList = new List<(string, double)>();
            // The out list is assigned before any check, so callers always get a list; it stays
            // empty when the provider, its pole sequence or the column is null.
            var filteredPoles = dataProvider?.GetFilteredProcessedPoles()?.ToList();
            if (filteredPoles == null || column == null) return;
            // Capacity is set to the pole count because exactly one pair is added per pole.
            stringList.Capacity = filteredPoles!.Count;
            foreach (var plane in filteredPoles)
            {
                double pValue = plane.PlanarInfo.GetQuantity(applyWeighting);
                string pArgument = column.GetDataFromPole(plane.PlanarInfo);
                stringList.Add((pArgument, pValue));
            }
        }
    }
    public class ChartDoubleData : IHaveArgumentValue
    {
        public ChartDoubleData(double a, double v)
        {
            Argument = a;
            Value = v;
        }

        public double Argument { get; set; }

        public double Value { get; set; }

        // IHaveArgumentValue
        public object GetArgument() => Argument;
        public object GetValue() => Value;

        public static void CreateList(bool applyWeighting, IProvideProcessedDipsData dataProvider, IColumnVM<double?> column, out List<(Maybe<double>, double)> doubleList)
        {
            doubleList = new List<(Maybe<double>, double)>();
            var filteredPoles = dataProvider?.GetFilteredProcessedPoles()?.ToList();
            if (filteredPoles == null || column == null) return;
            doubleList.Capacity = filteredPoles!.Count;
            foreach (var plane in filteredPoles)
            {
                double pValue = plane.PlanarInfo.GetQuantity(applyWeighting);
                double? pArgument = column.GetDataFromPole(plane.PlanarInfo);
                // A null column value becomes Maybe None rather than being skipped, so the list
                // keeps one entry per pole and callers choose whether to drop the missing ones.
                doubleList.Add((pArgument == null ? Maybe<double>.None : pArgument.Value, pValue));
            }
        }
    }

}
