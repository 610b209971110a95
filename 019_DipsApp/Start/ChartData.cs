using System.Text;
using LORRAVIA.Charting;

namespace DipsApp;

/// <summary>
/// The points of a chart's series as the chart views and the Copy Data command read them: each
/// item's argument and value come from the series' data members (or IHaveArgumentValue).
/// </summary>
public static class ChartData
{
   public static IEnumerable<(object? Argument, object? Value)> Items(IChartSeries series)
   {
      var typed = series as ChartSeries;
      foreach (var item in series.dataSource ?? Enumerable.Empty<object>())
      {
         if (item is IHaveArgumentValue av)
            yield return (av.GetArgument(), av.GetValue());
         else
            yield return (Member(item, typed?.ArgumentDataMember), Member(item, typed?.ValueDataMember));
      }
   }

   /// <summary>
   /// The chart's data as text to paste into a spreadsheet: each series under its name, one
   /// argument and value a line, separated by a tab, a blank line between series.
   /// </summary>
   public static string Text(ChartViewModel chart)
   {
      var text = new StringBuilder();
      foreach (var series in chart.seriesDataSource)
      {
         if (text.Length > 0)
            text.AppendLine();
         text.AppendLine((series as ChartSeries)?.SeriesOptions?.SeriesName ?? string.Empty);
         foreach (var (argument, value) in Items(series))
            text.Append(argument).Append('\t').Append(value).AppendLine();
      }
      return text.ToString();
   }

   private static object? Member(object item, string? name) =>
      string.IsNullOrEmpty(name) ? null
      : item is IDictionary<string, object> row ? row.TryGetValue(name, out var v) ? v : null
      : (object?)item.GetType().GetProperty(name)?.GetValue(item) ?? item.GetType().GetField(name)?.GetValue(item);
}
