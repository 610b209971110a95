using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using DipsProject;
using LORRAVIA.Charting;

namespace DipsApp.Views;

/// <summary>
/// A chart document drawn in plain WPF from what the view model's active chart holds: the title,
/// the legend (series names in their colours) when shown, and the footer (the statistics and filter
/// notes the chart view models put there) when shown. Between them, by the chart's kind:
/// - a pie series: a pie of its values, each slice labelled with its argument and share;
/// - a circular chart (the polar sensitivity chart): each series as a line through its points,
///   the argument an angle in degrees clockwise from the top, the value the distance from the
///   centre, over rings with their values and spokes every 30°;
/// - otherwise an X and a Y axis with their titles, ticks and values (grid lines where the axis
///   options ask), bars for bar series, a line through the points for line series (with dots where
///   the series shows markers), dots for point series. A point's argument and value come from the
///   series' data members (or IHaveArgumentValue); arguments that are not numbers are categories,
///   placed by their index and named under the axis. An axis spans its options' minimum and
///   maximum where set, else the data; the mouse wheel zooms in and out about the pointer, and
///   Zoom All (the chart view model's ZoomAll, set here) shows all of it again.
/// The view model's series are computed when it becomes the view's data context. The chart is
/// redrawn when its series or options change or the view is resized. The chart's image is the view
/// as shown, rendered by WPF.
/// </summary>
public class ChartDocumentView : UserControl
{
   private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange, Brushes.MediumPurple, Brushes.SaddleBrown };
   private const double Left = 64, Bottom = 44, Top = 8, Right = 16;

   private readonly Canvas plot = new() { ClipToBounds = true, Background = Brushes.White };
   private readonly TextBlock title = new() { FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
   private readonly WrapPanel legend = new() { HorizontalAlignment = HorizontalAlignment.Center };
   private readonly TextBlock footer = new() { Margin = new Thickness(8, 4, 8, 4), TextWrapping = TextWrapping.Wrap };
   private DipsChartViewModel? vm;
   private ChartViewModel? chart;
   private bool redrawPending;
   /// <summary>The zoomed part of the XY plot (argument and value ranges); null shows all of it.</summary>
   private (double XMin, double XMax, double YMin, double YMax)? zoom;
   /// <summary>The ranges last drawn, which the wheel zooms from.</summary>
   private (double XMin, double XMax, double YMin, double YMax) shown;

   public ChartDocumentView()
   {
      var panel = new DockPanel();
      DockPanel.SetDock(title, Dock.Top);
      DockPanel.SetDock(legend, Dock.Top);
      DockPanel.SetDock(footer, Dock.Bottom);
      panel.Children.Add(title);
      panel.Children.Add(legend);
      panel.Children.Add(footer);
      panel.Children.Add(plot);
      Content = panel;
      Background = Brushes.White;
      plot.SizeChanged += (_, _) => Redraw();
      plot.MouseWheel += OnMouseWheel;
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
            chart.chartOptions.PropertyChanged -= OnOptionsChanged;
            chart.ChartToImageMemoryStream = null;
            chart.ZoomAll = null;
         }
         chart = newChart;
         zoom = null;
         if (chart != null)
         {
            chart.seriesDataSource.CollectionChanged += OnSeriesChanged;
            chart.chartOptions.PropertyChanged += OnOptionsChanged;
            chart.ChartToImageMemoryStream = Image;
            chart.ZoomAll = () =>
            {
               zoom = null;
               Redraw();
            };
         }
      }
      RedrawLater();
   }

   private void OnSeriesChanged(object? sender, NotifyCollectionChangedEventArgs e) => RedrawLater();

   private void OnOptionsChanged(object? sender, PropertyChangedEventArgs e) => RedrawLater();

   /// <summary>A recompute changes the series and many options at once: they are drawn once, after it.</summary>
   private void RedrawLater()
   {
      if (redrawPending)
         return;
      redrawPending = true;
      Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Redraw));
   }

   private void Redraw()
   {
      redrawPending = false;
      plot.Children.Clear();
      legend.Children.Clear();
      var options = chart?.chartOptions;
      title.Text = options?.ChartTitle ?? string.Empty;
      footer.Text = options is { ChartFooterVisible: true } ? options.ChartFooter.Trim('\n') : string.Empty;
      footer.Visibility = footer.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
      if (chart == null || options == null || plot.ActualWidth <= Left + Right || plot.ActualHeight <= Top + Bottom)
         return;

      var series = chart.seriesDataSource.Select((s, i) => new Drawn(s as ChartSeries, Items(s).ToList(), SeriesBrush(s, i))).Where(s => s.Items.Count > 0).ToList();
      if (options.ShowLegend)
      {
         foreach (var s in series.Where(s => !string.IsNullOrEmpty(s.Series?.SeriesOptions?.SeriesName)))
            legend.Children.Add(new TextBlock { Text = "■ " + s.Series!.SeriesOptions.SeriesName, Foreground = s.Brush, Margin = new Thickness(6, 0, 6, 0) });
      }
      if (series.Count == 0)
         return;
      if (series.Any(s => s.Series?.SeriesType == SeriesType.Pie))
         DrawPies(series.Where(s => s.Series?.SeriesType == SeriesType.Pie).ToList());
      else if (options is CircularChartOptionsViewModel)
         DrawPolar(series);
      else
         DrawXY(series, options as XYChartOptionsViewModel);
   }

   /// <summary>A series as drawn: its items (argument, and value where it is a number) and its brush.</summary>
   private sealed record Drawn(ChartSeries? Series, List<(object? Argument, double? Value)> Items, Brush Brush);

   private static Brush SeriesBrush(IChartSeries series, int index)
   {
      var color = (series as ChartSeries)?.SeriesOptions?.Color;
      return color is { A: > 0 } c ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B)) : Palette[index % Palette.Length];
   }

   private void DrawXY(List<Drawn> series, XYChartOptionsViewModel? options)
   {
      // Arguments that are not all numbers are categories, placed by their index in the longest
      // series and named under the axis.
      bool categories = series.Any(s => s.Items.Any(p => !TryNumber(p.Argument, out _)));
      var names = categories ? series.OrderByDescending(s => s.Items.Count).First().Items.Select(p => Convert.ToString(p.Argument) ?? string.Empty).ToList() : [];
      var points = series.Select(s => s.Items.Select((p, i) => (X: categories ? Category(names, p.Argument, i) : Number(p.Argument), Y: p.Value)).Where(p => p.Y.HasValue).Select(p => (p.X, Y: p.Y!.Value)).ToList()).ToList();
      var all = points.SelectMany(p => p).ToList();
      if (all.Count == 0)
         return;

      bool bars = series.Any(s => s.Series?.SeriesType == SeriesType.SideBySideBar);
      double xMin = options?.MinX ?? all.Min(p => p.X), xMax = options?.MaxX ?? all.Max(p => p.X);
      // Bars stand half a slot in from the ends of the argument axis.
      double slot = bars ? MinSpacing(all.Select(p => p.X)) : 0;
      if (options?.MinX == null) xMin -= slot / 2;
      if (options?.MaxX == null) xMax += slot / 2;
      double yMin = options?.MinY ?? Math.Min(0, all.Min(p => p.Y)), yMax = options?.MaxY ?? all.Max(p => p.Y);
      if (xMax <= xMin) { xMin -= 0.5; xMax += 0.5; }
      if (yMax <= yMin) yMax = yMin + 1;
      if (zoom is { } z)
         (xMin, xMax, yMin, yMax) = z;
      shown = (xMin, xMax, yMin, yMax);

      double w = plot.ActualWidth - Left - Right, h = plot.ActualHeight - Top - Bottom;
      Point At(double x, double y) => new(Left + (x - xMin) / (xMax - xMin) * w, Top + h - (y - yMin) / (yMax - yMin) * h);

      // The axes, their ticks and values, their titles.
      var axis = new Pen(Brushes.Gray, 1);
      bool xGrid = options?.XAxisVM.axisOptions.GridLinesVisible == true, yGrid = options?.YAxisVM.axisOptions.GridLinesVisible == true;
      foreach (double y in Ticks(yMin, yMax))
      {
         var p = At(xMin, y);
         Line(p.X - 4, p.Y, yGrid ? Left + w : p.X, p.Y, yGrid ? Brushes.Gainsboro : Brushes.Gray);
         Label(Format(y), p.X - 6, p.Y, 1, 0.5);
      }
      if (categories)
      {
         // As many names as fit, evenly spaced.
         int every = Math.Max(1, (int)Math.Ceiling(names.Count * 60 / w));
         for (int i = 0; i < names.Count; i += every)
         {
            var p = At(i, yMin);
            if (p.X < Left - 1 || p.X > Left + w + 1)
               continue;
            Line(p.X, p.Y, p.X, p.Y + 4, Brushes.Gray);
            Label(names[i], p.X, p.Y + 6, 0.5, 0);
         }
      }
      else
      {
         foreach (double x in Ticks(xMin, xMax))
         {
            var p = At(x, yMin);
            Line(p.X, xGrid ? Top : p.Y, p.X, p.Y + 4, xGrid ? Brushes.Gainsboro : Brushes.Gray);
            Label(Format(x), p.X, p.Y + 6, 0.5, 0);
         }
      }
      Line(Left, Top, Left, Top + h, Brushes.Gray);
      Line(Left, Top + h, Left + w, Top + h, Brushes.Gray);
      Label(options?.XTitle, Left + w / 2, Top + h + 24, 0.5, 0);
      Label(options?.YTitle, 2, Top + h / 2, 0, 0.5, upright: true);

      var clip = new Canvas { ClipToBounds = true, Width = w, Height = h };
      Canvas.SetLeft(clip, Left);
      Canvas.SetTop(clip, Top);
      plot.Children.Add(clip);
      Point In(double x, double y) { var p = At(x, y); return new(p.X - Left, p.Y - Top); }
      int barSeries = series.Count(s => s.Series?.SeriesType == SeriesType.SideBySideBar), bar = 0;
      double slotWidth = slot / (xMax - xMin) * w;
      for (int i = 0; i < series.Count; i++)
      {
         var brush = series[i].Brush;
         SeriesType type = series[i].Series?.SeriesType ?? SeriesType.Line;
         if (type == SeriesType.SideBySideBar)
         {
            // Bars of several series stand side by side within a slot.
            double width = slotWidth * 0.8 / barSeries;
            foreach (var (x, y) in points[i])
            {
               Point top = In(x, y), bottom = In(x, Math.Max(yMin, 0));
               var rect = new Rectangle { Width = Math.Max(1, width), Height = Math.Abs(bottom.Y - top.Y), Fill = brush };
               Canvas.SetLeft(rect, top.X - slotWidth * 0.4 + bar * width);
               Canvas.SetTop(rect, Math.Min(top.Y, bottom.Y));
               clip.Children.Add(rect);
            }
            bar++;
            continue;
         }
         if (type is SeriesType.Line or SeriesType.ScatterLine)
            clip.Children.Add(new Polyline { Stroke = brush, StrokeThickness = 2, Points = new PointCollection(points[i].Select(p => In(p.X, p.Y))) });
         if (type is SeriesType.Point or SeriesType.ScatterLine || series[i].Series?.SeriesOptions?.ShowMarkers == true)
         {
            foreach (var (x, y) in points[i])
               Dot(clip, In(x, y), brush);
         }
      }
   }

   private void DrawPolar(List<Drawn> series)
   {
      var values = series.SelectMany(s => s.Items).Where(p => p.Value.HasValue).Select(p => p.Value!.Value).ToList();
      if (values.Count == 0)
         return;
      var rings = Ticks(0, Math.Max(values.Max(), 1e-9)).Where(r => r > 0).ToList();
      double rMax = rings.Count > 0 ? Math.Max(rings[^1], values.Max()) : values.Max();
      double radius = Math.Min(plot.ActualWidth, plot.ActualHeight) / 2 - 24;
      // A chart with no room left inside its labels (48 px or less) is not drawn.
      if (radius <= 0)
         return;
      var centre = new Point(plot.ActualWidth / 2, plot.ActualHeight / 2);
      Point At(double degrees, double r)
      {
         double a = degrees * Math.PI / 180, d = r / rMax * radius;
         return new(centre.X + d * Math.Sin(a), centre.Y - d * Math.Cos(a));
      }

      foreach (double r in rings)
      {
         double d = r / rMax * radius;
         var ring = new Ellipse { Width = 2 * d, Height = 2 * d, Stroke = Brushes.Gainsboro };
         Canvas.SetLeft(ring, centre.X - d);
         Canvas.SetTop(ring, centre.Y - d);
         plot.Children.Add(ring);
         Label(Format(r), centre.X + 2, centre.Y - d, 0, 1);
      }
      for (int degrees = 0; degrees < 360; degrees += 30)
      {
         var end = At(degrees, rMax);
         Line(centre.X, centre.Y, end.X, end.Y, Brushes.Gainsboro);
         var label = At(degrees, rMax * 1.08);
         Label(degrees + "°", label.X, label.Y, 0.5, 0.5);
      }
      foreach (var s in series)
      {
         // Arguments that are not numbers share the circle evenly.
         var points = s.Items.Select((p, i) => (Angle: TryNumber(p.Argument, out double a) ? a : i * 360.0 / s.Items.Count, p.Value)).Where(p => p.Value.HasValue).Select(p => At(p.Angle, p.Value!.Value)).ToList();
         plot.Children.Add(new Polyline { Stroke = s.Brush, StrokeThickness = 2, Points = new PointCollection(points) });
         if (s.Series?.SeriesOptions?.ShowMarkers == true)
            points.ForEach(p => Dot(plot, p, s.Brush));
      }
   }

   private void DrawPies(List<Drawn> pies)
   {
      double width = plot.ActualWidth / pies.Count;
      for (int n = 0; n < pies.Count; n++)
      {
         var slices = pies[n].Items.Where(p => p.Value > 0).ToList();
         double total = slices.Sum(p => p.Value!.Value);
         // A pie with no room left inside its labels (96 px or less) is not drawn.
         double radius = Math.Min(width, plot.ActualHeight) / 2 - 48;
         if (total <= 0 || radius <= 0)
            continue;
         var centre = new Point(width * (n + 0.5), plot.ActualHeight / 2);
         Point At(double turn, double r) => new(centre.X + r * Math.Sin(turn * 2 * Math.PI), centre.Y - r * Math.Cos(turn * 2 * Math.PI));
         double start = 0;
         for (int i = 0; i < slices.Count; i++)
         {
            double share = slices[i].Value!.Value / total;
            var brush = Palette[i % Palette.Length];
            if (share >= 1)
            {
               var whole = new Ellipse { Width = 2 * radius, Height = 2 * radius, Fill = brush };
               Canvas.SetLeft(whole, centre.X - radius);
               Canvas.SetTop(whole, centre.Y - radius);
               plot.Children.Add(whole);
            }
            else
            {
               var figure = new PathFigure { StartPoint = centre, IsClosed = true };
               figure.Segments.Add(new LineSegment(At(start, radius), true));
               figure.Segments.Add(new ArcSegment(At(start + share, radius), new Size(radius, radius), 0, share > 0.5, SweepDirection.Clockwise, true));
               plot.Children.Add(new System.Windows.Shapes.Path { Fill = brush, Stroke = Brushes.White, Data = new PathGeometry([figure]) });
            }
            var label = At(start + share / 2, radius + 16);
            Label($"{slices[i].Argument} ({share:P0})", label.X, label.Y, label.X < centre.X ? 1 : 0, 0.5);
            start += share;
         }
      }
   }

   private void OnMouseWheel(object sender, MouseWheelEventArgs e)
   {
      // Until an XY plot has been drawn there are no ranges to zoom from.
      if (chart == null || shown.XMax <= shown.XMin || chart.chartOptions is CircularChartOptionsViewModel || chart.seriesDataSource.Any(s => (s as ChartSeries)?.SeriesType == SeriesType.Pie))
         return;
      // Each notch shows a fifth less (or more) of both axes, about the point under the pointer.
      var p = e.GetPosition(plot);
      double w = plot.ActualWidth - Left - Right, h = plot.ActualHeight - Top - Bottom;
      double fx = Math.Clamp((p.X - Left) / w, 0, 1), fy = Math.Clamp(1 - (p.Y - Top) / h, 0, 1);
      double scale = e.Delta > 0 ? 0.8 : 1.25;
      var (xMin, xMax, yMin, yMax) = shown;
      double x = xMin + fx * (xMax - xMin), y = yMin + fy * (yMax - yMin);
      zoom = (x - fx * (xMax - xMin) * scale, x + (1 - fx) * (xMax - xMin) * scale, y - fy * (yMax - yMin) * scale, y + (1 - fy) * (yMax - yMin) * scale);
      Redraw();
      e.Handled = true;
   }

   private void Line(double x1, double y1, double x2, double y2, Brush brush) =>
      plot.Children.Add(new System.Windows.Shapes.Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = 1 });

   /// <summary>Text at (x, y), aligned by the fractions of its size given (0 left or top, 1 right or bottom); upright reads bottom to top.</summary>
   private void Label(string? text, double x, double y, double alignX, double alignY, bool upright = false)
   {
      var label = new TextBlock { Text = text ?? string.Empty, FontSize = 11 };
      if (upright)
         label.LayoutTransform = new RotateTransform(-90);
      label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      Canvas.SetLeft(label, x - alignX * label.DesiredSize.Width);
      Canvas.SetTop(label, y - alignY * label.DesiredSize.Height);
      plot.Children.Add(label);
   }

   private static void Dot(Canvas canvas, Point c, Brush brush)
   {
      var dot = new Ellipse { Width = 5, Height = 5, Fill = brush };
      Canvas.SetLeft(dot, c.X - 2.5);
      Canvas.SetTop(dot, c.Y - 2.5);
      canvas.Children.Add(dot);
   }

   /// <summary>Round values from min to max, about five of them (steps of 1, 2 or 5 times a power of ten).</summary>
   private static List<double> Ticks(double min, double max)
   {
      double raw = (max - min) / 5, magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
      double step = magnitude * (raw / magnitude < 1.5 ? 1 : raw / magnitude < 3 ? 2 : raw / magnitude < 7 ? 5 : 10);
      var ticks = new List<double>();
      // A step lost in the values' precision (a range the wheel zoomed in that far) would never move t.
      for (double t = Math.Ceiling(min / step) * step; t <= max + step * 1e-9 && t + step > t; t += step)
         ticks.Add(Math.Abs(t) < step * 1e-9 ? 0 : t);
      return ticks;
   }

   private static string Format(double value) => value.ToString("G6");

   private static double MinSpacing(IEnumerable<double> xs)
   {
      var sorted = xs.Distinct().OrderBy(x => x).ToList();
      return sorted.Count < 2 ? 1 : sorted.Zip(sorted.Skip(1), (a, b) => b - a).Min();
   }

   private static double Category(List<string> names, object? argument, int index)
   {
      int i = names.IndexOf(Convert.ToString(argument) ?? string.Empty);
      return i >= 0 ? i : index;
   }

   private static double Number(object? argument) => TryNumber(argument, out double x) ? x : 0;

   /// <summary>The view as shown, drawn to a PNG image; null while it has no size.</summary>
   private MemoryStream? Image()
   {
      if (redrawPending)
         Redraw();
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

   private static IEnumerable<(object? Argument, double? Value)> Items(IChartSeries series)
   {
      foreach (var (argument, value) in ChartData.Items(series))
         yield return (argument, TryNumber(value, out double y) ? y : null);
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
