using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DipsProject;
using LORRAVIA.Charting;

namespace DipsApp.Views;

/// <summary>
/// A chart document drawn in plain WPF: the title, then the series of the view model's active
/// chart scaled into one plot area: bars for bar series, a line through the points for line
/// series, dots for point series. A point's argument and value come from the series' data
/// members (or IHaveArgumentValue); an argument that is not a number is placed by its index.
/// The view model's series are computed when it becomes the view's data context.
/// The chart is redrawn when its series change or the view is resized. The chart's image is the
/// view as shown, rendered by WPF.
/// </summary>
public class ChartDocumentView : UserControl
{
   private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange, Brushes.MediumPurple, Brushes.SaddleBrown };

   private readonly Canvas plot = new() { ClipToBounds = true };
   private readonly TextBlock title = new() { FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
   private DipsChartViewModel? vm;
   private ChartViewModel? chart;

   public ChartDocumentView()
   {
      var panel = new DockPanel();
      DockPanel.SetDock(title, Dock.Top);
      panel.Children.Add(title);
      panel.Children.Add(new Border { Margin = new Thickness(40, 8, 16, 32), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1, 0, 0, 1), Child = plot });
      Content = panel;
      Background = Brushes.White;
      plot.SizeChanged += (_, _) => Redraw();
      DataContextChanged += (_, e) => Attach(e.NewValue as DipsChartViewModel);
   }

   private void Attach(DipsChartViewModel? newVM)
   {
      if (vm != null)
         vm.PropertyChanged -= OnChartChanged;
      vm = newVM;
      if (vm != null)
         vm.PropertyChanged += OnChartChanged;
      // The chart view models compute their series when their settings or data change; the view
      // that shows one has it computed first.
      vm?.RecomputeData();
      Follow(vm?.chartViewModel);
   }

   private void OnChartChanged(object? sender, PropertyChangedEventArgs e) => Follow(vm?.chartViewModel);

   private void Follow(ChartViewModel? newChart)
   {
      if (chart != newChart)
      {
         if (chart != null)
         {
            chart.seriesDataSource.CollectionChanged -= OnSeriesChanged;
            chart.ChartToImageMemoryStream = null;
         }
         chart = newChart;
         if (chart != null)
         {
            chart.seriesDataSource.CollectionChanged += OnSeriesChanged;
            chart.ChartToImageMemoryStream = Image;
         }
      }
      Redraw();
   }

   private void OnSeriesChanged(object? sender, NotifyCollectionChangedEventArgs e) => Redraw();

   private void Redraw()
   {
      plot.Children.Clear();
      title.Text = chart?.chartOptions.ChartTitle ?? string.Empty;
      if (chart == null || plot.ActualWidth <= 0 || plot.ActualHeight <= 0)
         return;

      var series = chart.seriesDataSource.Select(s => (Series: s, Points: Points(s).ToList())).Where(s => s.Points.Count > 0).ToList();
      var all = series.SelectMany(s => s.Points).ToList();
      if (all.Count == 0)
         return;
      double xMin = all.Min(p => p.X), xMax = all.Max(p => p.X);
      double yMin = Math.Min(0, all.Min(p => p.Y)), yMax = all.Max(p => p.Y);
      if (xMax <= xMin) { xMin -= 0.5; xMax += 0.5; }
      if (yMax <= yMin) yMax = yMin + 1;
      double w = plot.ActualWidth, h = plot.ActualHeight;
      Point At(double x, double y) => new((x - xMin) / (xMax - xMin) * w, h - (y - yMin) / (yMax - yMin) * h);

      for (int i = 0; i < series.Count; i++)
      {
         Brush brush = Palette[i % Palette.Length];
         var (s, points) = series[i];
         SeriesType type = (s as ChartSeries)?.SeriesType ?? SeriesType.Line;
         if (type == SeriesType.SideBySideBar)
         {
            double slot = w / Math.Max(1, points.Count + 1) / Math.Max(1, series.Count);
            foreach (var p in points)
            {
               Point top = At(p.X, p.Y), bottom = At(p.X, 0);
               var bar = new Rectangle { Width = Math.Max(1, slot * 0.8), Height = Math.Abs(bottom.Y - top.Y), Fill = brush };
               Canvas.SetLeft(bar, top.X - slot / 2 + i * slot);
               Canvas.SetTop(bar, Math.Min(top.Y, bottom.Y));
               plot.Children.Add(bar);
            }
            continue;
         }
         if (type is SeriesType.Line or SeriesType.ScatterLine)
            plot.Children.Add(new Polyline { Stroke = brush, StrokeThickness = 2, Points = new PointCollection(points.Select(p => At(p.X, p.Y))) });
         if (type is SeriesType.Point or SeriesType.ScatterLine or SeriesType.Pie)
         {
            foreach (var p in points)
            {
               Point c = At(p.X, p.Y);
               var dot = new Ellipse { Width = 5, Height = 5, Fill = brush };
               Canvas.SetLeft(dot, c.X - 2.5);
               Canvas.SetTop(dot, c.Y - 2.5);
               plot.Children.Add(dot);
            }
         }
      }
   }

   /// <summary>The view as shown, drawn to a PNG image; null while it has no size.</summary>
   private MemoryStream? Image()
   {
      if (ActualWidth < 1 || ActualHeight < 1)
         return null;
      var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
      bitmap.Render(this);
      var encoder = new PngBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      var stream = new MemoryStream();
      encoder.Save(stream);
      return stream;
   }

   private static IEnumerable<(double X, double Y)> Points(IChartSeries series)
   {
      int i = 0;
      foreach (var (argument, value) in ChartData.Items(series))
      {
         if (TryNumber(value, out double y))
            yield return (TryNumber(argument, out double x) ? x : i, y);
         i++;
      }
   }

   private static bool TryNumber(object? value, out double number)
   {
      number = 0;
      if (value is null or string)
         return false;
      try
      {
         number = Convert.ToDouble(value);
         return !double.IsNaN(number) && !double.IsInfinity(number);
      }
      catch (Exception e) when (e is InvalidCastException or FormatException)
      {
         return false;
      }
   }
}
