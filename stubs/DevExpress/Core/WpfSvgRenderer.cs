// Stands in for DevExpress.Xpf.Core.Native's WpfSvgRenderer: reads an SVG icon from a pack URI and
// draws its shapes (path, rect, circle, ellipse, line, polyline, polygon, in groups, with fill,
// stroke, opacity, simple transforms and class rules from a <style> block) into a DrawingImage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>
    /// Loads the icon's XML from a file path or an application resource and collects the class
    /// rules from every style element. It then walks the elements depth first: each one takes its
    /// parent's style, overlaid in turn by its class rules, its attributes and its inline style.
    /// Groups become nested DrawingGroups and shapes become GeometryDrawings. An element hidden by
    /// display none or a zero opacity is skipped together with its children. When the root has a
    /// view box, or a positive width and height, the result is clipped to that rectangle, and a
    /// transparent rectangle of the same size fixes the image's bounds.
    /// </summary>
    public static class WpfSvgRenderer
    {
        /// <summary>
        /// The five object arguments are accepted in the callers' form and not used; freeze makes the
        /// image frozen so it can be shared between threads. A shape that cannot be read is left
        /// out, so a partly unreadable icon still shows its other shapes.
        /// </summary>
        public static ImageSource CreateImageSource(Uri uri, object? palette, object? state, object? size, object? owner, object? theme, bool freeze, bool usePalette)
        {
            XDocument doc;
            using (Stream stream = OpenStream(uri))
            {
                doc = XDocument.Load(stream);
            }

            XElement root = doc.Root ?? throw new InvalidDataException("Empty SVG document: " + uri);
            var classes = ReadClassRules(root);
            var drawing = new DrawingGroup();
            DrawChildren(root, drawing, classes, new Style());

            Rect? viewBox = ReadViewBox(root);
            if (viewBox is Rect vb)
            {
                // Clip to the view box, so the image's bounds are those of the icon's canvas.
                drawing.ClipGeometry = new RectangleGeometry(vb);
                drawing.Children.Insert(0, new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(vb)));
            }

            var image = new DrawingImage(drawing);
            if (freeze && image.CanFreeze)
                image.Freeze();
            return image;
        }

        private static Stream OpenStream(Uri uri)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            var info = Application.GetResourceStream(uri) ?? throw new IOException("Cannot find resource " + uri);
            return info.Stream;
        }

        private static Rect? ReadViewBox(XElement root)
        {
            string? vb = (string?)root.Attribute("viewBox");
            if (vb != null)
            {
                double[] n = Numbers(vb);
                if (n.Length == 4)
                    return new Rect(n[0], n[1], n[2], n[3]);
            }
            double w = Length((string?)root.Attribute("width")), h = Length((string?)root.Attribute("height"));
            return w > 0 && h > 0 ? new Rect(0, 0, w, h) : null;
        }

        /// <summary>Reads rules of the form ".Name{fill:#727272;}" from &lt;style&gt; elements.</summary>
        private static Dictionary<string, string> ReadClassRules(XElement root)
        {
            var rules = new Dictionary<string, string>();
            foreach (var style in root.Descendants().Where(e => e.Name.LocalName == "style"))
            {
                foreach (Match m in Regex.Matches(style.Value, @"([^{}]+)\{([^}]*)\}"))
                {
                    foreach (string selector in m.Groups[1].Value.Split(','))
                    {
                        string s = selector.Trim();
                        if (s.StartsWith("."))
                            rules[s.Substring(1)] = m.Groups[2].Value;
                    }
                }
            }
            return rules;
        }

        private sealed class Style
        {
            public string? Fill = "black";
            public string? Stroke;
            public double StrokeWidth = 1;
            public double Opacity = 1;

            public Style With(XElement e, Dictionary<string, string> classes)
            {
                var s = (Style)MemberwiseClone();
                s.Opacity = 1;
                var props = new Dictionary<string, string>();
                foreach (string cls in ((string?)e.Attribute("class") ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (classes.TryGetValue(cls, out string? rule))
                        ParseDeclarations(rule, props);
                }
                foreach (var a in e.Attributes())
                    props[a.Name.LocalName] = a.Value;
                if (props.TryGetValue("style", out string? inline))
                    ParseDeclarations(inline, props);

                if (props.TryGetValue("fill", out string? fill)) s.Fill = fill;
                if (props.TryGetValue("stroke", out string? stroke)) s.Stroke = stroke;
                if (props.TryGetValue("stroke-width", out string? sw)) s.StrokeWidth = Length(sw);
                if (props.TryGetValue("opacity", out string? op)) s.Opacity = Number(op);
                if (props.TryGetValue("display", out string? display) && display.Trim() == "none") s.Opacity = 0;
                return s;
            }
        }

        private static void ParseDeclarations(string text, Dictionary<string, string> props)
        {
            foreach (string decl in text.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon > 0)
                    props[decl.Substring(0, colon).Trim()] = decl.Substring(colon + 1).Trim();
            }
        }

        private static void DrawChildren(XElement parent, DrawingGroup target, Dictionary<string, string> classes, Style inherited)
        {
            foreach (XElement e in parent.Elements())
            {
                string name = e.Name.LocalName;
                if (name is "defs" or "style" or "title" or "desc" or "metadata")
                    continue;

                Style style = inherited.With(e, classes);
                if (style.Opacity <= 0)
                    continue;

                if (name is "g" or "svg")
                {
                    var group = new DrawingGroup { Opacity = style.Opacity, Transform = ReadTransform(e) };
                    DrawChildren(e, group, classes, style);
                    target.Children.Add(group);
                    continue;
                }

                Geometry? geometry;
                try
                {
                    geometry = ReadGeometry(e);
                }
                catch (FormatException)
                {
                    geometry = null;
                }
                if (geometry == null)
                    continue;

                Transform? transform = ReadTransform(e);
                if (transform != null)
                    geometry.Transform = transform;

                Brush? fill = name is "line" or "polyline" && style.Fill == "black" ? null : ReadBrush(style.Fill);
                Brush? strokeBrush = ReadBrush(style.Stroke);
                Pen? pen = strokeBrush != null ? new Pen(strokeBrush, style.StrokeWidth) : null;
                var drawing = new GeometryDrawing(fill, pen, geometry);
                if (style.Opacity < 1)
                {
                    var wrap = new DrawingGroup { Opacity = style.Opacity };
                    wrap.Children.Add(drawing);
                    target.Children.Add(wrap);
                }
                else
                {
                    target.Children.Add(drawing);
                }
            }
        }

        private static Geometry? ReadGeometry(XElement e)
        {
            double A(string n) => Length((string?)e.Attribute(n));
            switch (e.Name.LocalName)
            {
                case "path":
                    string? d = (string?)e.Attribute("d");
                    if (string.IsNullOrWhiteSpace(d))
                        return null;
                    // A parsed path fills even-odd unless it starts with F1; SVG fills non-zero by default.
                    return Geometry.Parse(((string?)e.Attribute("fill-rule") == "evenodd" ? "F0 " : "F1 ") + d);
                case "rect":
                    return new RectangleGeometry(new Rect(A("x"), A("y"), A("width"), A("height")), A("rx"), A("ry") > 0 ? A("ry") : A("rx"));
                case "circle":
                    return new EllipseGeometry(new Point(A("cx"), A("cy")), A("r"), A("r"));
                case "ellipse":
                    return new EllipseGeometry(new Point(A("cx"), A("cy")), A("rx"), A("ry"));
                case "line":
                    return new LineGeometry(new Point(A("x1"), A("y1")), new Point(A("x2"), A("y2")));
                case "polyline":
                case "polygon":
                    double[] p = Numbers((string?)e.Attribute("points") ?? string.Empty);
                    if (p.Length < 4)
                        return null;
                    var figure = new PathFigure { StartPoint = new Point(p[0], p[1]), IsClosed = e.Name.LocalName == "polygon" };
                    for (int i = 2; i + 1 < p.Length; i += 2)
                        figure.Segments.Add(new LineSegment(new Point(p[i], p[i + 1]), true));
                    return new PathGeometry(new[] { figure });
                default:
                    return null;
            }
        }

        private static Transform? ReadTransform(XElement e)
        {
            string? text = (string?)e.Attribute("transform");
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var group = new TransformGroup();
            foreach (Match m in Regex.Matches(text, @"(\w+)\s*\(([^)]*)\)"))
            {
                double[] n = Numbers(m.Groups[2].Value);
                Transform? t = m.Groups[1].Value switch
                {
                    "translate" when n.Length >= 1 => new TranslateTransform(n[0], n.Length > 1 ? n[1] : 0),
                    "scale" when n.Length >= 1 => new ScaleTransform(n[0], n.Length > 1 ? n[1] : n[0]),
                    "rotate" when n.Length >= 1 => new RotateTransform(n[0], n.Length > 2 ? n[1] : 0, n.Length > 2 ? n[2] : 0),
                    "matrix" when n.Length == 6 => new MatrixTransform(n[0], n[1], n[2], n[3], n[4], n[5]),
                    _ => null
                };
                if (t != null)
                    group.Children.Insert(0, t);
            }
            return group;
        }

        private static Brush? ReadBrush(string? value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "none" || value.StartsWith("url("))
                return null;
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value.Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static double[] Numbers(string text) =>
            Regex.Matches(text, @"-?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?")
                 .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        private static double Number(string text)
        {
            double[] n = Numbers(text);
            return n.Length > 0 ? n[0] : 0;
        }

        private static double Length(string? text) => text == null ? 0 : Number(text);
    }
}
