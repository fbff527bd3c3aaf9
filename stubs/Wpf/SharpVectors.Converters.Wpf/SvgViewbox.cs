// Stand-in for SharpVectors' SvgViewbox: shows the SVG file at Source (a file or a web address), scaled to fit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(SvgViewbox),
            new PropertyMetadata(null, (d, e) => ((SvgViewbox)d).load((Uri)e.NewValue)));

        private static readonly HttpClient s_client = new();

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private async void load(Uri source)
        {
            Child = null;
            if (source == null)
                return;

            try
            {
                string text = source.IsFile ? await File.ReadAllTextAsync(source.LocalPath) : await s_client.GetStringAsync(source);
                // A newer Source set while this one was loading wins.
                if (source == Source)
                    Child = new Image { Source = new DrawingImage(to_drawing(XDocument.Parse(text).Root)) };
            }
            catch (Exception)
            {
                // An image that cannot be read or parsed shows nothing.
            }
        }

        /// <summary>
        /// Draws the filled shapes (path, rect, circle); strokes, transforms and styles are not read.
        /// </summary>
        private static Drawing to_drawing(XElement svg)
        {
            DrawingGroup group = new();
            string[] view_box = (svg.Attribute("viewBox")?.Value ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (view_box.Length == 4)
            {
                var v = view_box.Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                // A transparent box over the whole view box keeps the icon's margins when scaled.
                group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(v[0], v[1], v[2], v[3]))));
            }

            foreach (var e in svg.Descendants())
            {
                Geometry geometry = e.Name.LocalName switch
                {
                    // SVG fills by the nonzero rule unless told otherwise; WPF path text defaults to even-odd.
                    "path" => Geometry.Parse((inherited(e, "fill-rule") == "evenodd" ? "F0 " : "F1 ") + e.Attribute("d")?.Value),
                    "rect" => new RectangleGeometry(new Rect(num(e, "x"), num(e, "y"), num(e, "width"), num(e, "height")), num(e, "rx"), num(e, "ry")),
                    "circle" => new EllipseGeometry(new Point(num(e, "cx"), num(e, "cy")), num(e, "r"), num(e, "r")),
                    _ => null
                };
                if (geometry == null)
                    continue;

                string fill = inherited(e, "fill") ?? "black";
                if (fill != "none")
                    group.Children.Add(new GeometryDrawing(brush(fill), null, geometry));
            }
            return group;
        }

        private static string inherited(XElement e, string name)
        {
            return e.AncestorsAndSelf().Select(x => x.Attribute(name)?.Value).FirstOrDefault(x => x != null);
        }

        private static double num(XElement e, string name)
        {
            return double.TryParse(e.Attribute(name)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;
        }

        private static Brush brush(string fill)
        {
            try
            {
                return (Brush)new BrushConverter().ConvertFromInvariantString(fill);
            }
            catch (Exception)
            {
                // Colours WPF does not name (e.g. currentColor) are drawn black.
                return Brushes.Black;
            }
        }
    }
}
