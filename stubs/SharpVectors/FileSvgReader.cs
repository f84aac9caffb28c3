// Stand-in for SharpVectors (not served here): reads an SVG's <path> elements, with their fill and
// fill rule, into a WPF DrawingGroup clipped to the view box.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
        }

        public DrawingGroup Read(Stream stream)
        {
            var svg = XDocument.Load(stream).Root;
            var box = ((string)svg.Attribute("viewBox") ?? $"0 0 {_Number(svg, "width")} {_Number(svg, "height")}")
                .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            var group = new DrawingGroup { ClipGeometry = new RectangleGeometry(new Rect(box[0], box[1], box[2], box[3])) };
            foreach (var path in svg.Descendants().Where(x => x.Name.LocalName == "path"))
            {
                var geometry = PathGeometry.CreateFromGeometry(Geometry.Parse((string)path.Attribute("d")));
                geometry.FillRule = (string)path.Attribute("fill-rule") == "evenodd" ? FillRule.EvenOdd : FillRule.Nonzero;
                var fill = (string)path.Attribute("fill");
                var brush = fill == "none" ? null : fill == null ? Brushes.Black : (Brush)new BrushConverter().ConvertFromInvariantString(fill);
                group.Children.Add(new GeometryDrawing(brush, null, geometry));
            }
            return group;
        }

        private static string _Number(XElement svg, string name) => new string(((string)svg.Attribute(name) ?? "0").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
    }
}
