using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper;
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

   /// <summary>
   /// The chart's data as a spreadsheet file (CSV) in the temp folder, named for the chart's title
   /// and the time: the same rows as Text, each series under its name, one argument and value a
   /// row, an empty row between series. Returns the file's path.
   /// </summary>
   public static string WriteCsv(ChartViewModel chart)
   {
      string title = string.IsNullOrWhiteSpace(chart.chartOptions?.ChartTitle) ? "Chart" : chart.chartOptions.ChartTitle;
      foreach (char c in Path.GetInvalidFileNameChars())
         title = title.Replace(c, '_');
      string path = Path.Combine(Path.GetTempPath(), $"{title} {DateTime.Now:yyyyMMdd-HHmmss-fff}.csv");
      using var writer = new StreamWriter(path);
      using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
      bool first = true;
      foreach (var series in chart.seriesDataSource)
      {
         if (!first)
            csv.NextRecord();
         first = false;
         csv.WriteField((series as ChartSeries)?.SeriesOptions?.SeriesName ?? string.Empty);
         csv.NextRecord();
         foreach (var (argument, value) in Items(series))
         {
            csv.WriteField(Convert.ToString(argument, CultureInfo.InvariantCulture));
            csv.WriteField(Convert.ToString(value, CultureInfo.InvariantCulture));
            csv.NextRecord();
         }
      }
      return path;
   }

   private static object? Member(object item, string? name) =>
      string.IsNullOrEmpty(name) ? null
      : item is IDictionary<string, object> row ? row.TryGetValue(name, out var v) ? v : null
      : (object?)item.GetType().GetProperty(name)?.GetValue(item) ?? item.GetType().GetField(name)?.GetValue(item);
}
