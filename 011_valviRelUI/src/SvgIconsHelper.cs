/*
 * Loads SVG icons embedded as assembly resources and turns them into WPF DrawingImage objects with
 * SharpVectors, optionally repainting every shape with one brush. Results are cached by icon name
 * and brush, but the cache is read only when a brush is given, so a null brush always re-reads the
 * resource. Any exception is logged and gives null.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;

using Serilog;

using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace valviRel.UI
{
    public class SvgIconsHelper
    {
        /// <summary>
        /// A transparent 64 by 64 square that takes up space but shows nothing.
        /// </summary>
        public static DrawingImage Empty { get; } = new DrawingImage
                                                    {
                                                        Drawing = new GeometryDrawing(
                                                                                      Brushes.Transparent,
                                                                                      null,
                                                                                      new RectangleGeometry(new Rect(new Point(0, 0), new Point(64, 64))))
                                                    };

        public static DrawingImage GetIcon(string icon, SolidColorBrush brush = null)
        {
            if (brush != null && _Cache.TryGetValue((icon, brush), out var drawingImage)) return drawingImage;

            var svgReader = new FileSvgReader(new WpfDrawingSettings {IncludeRuntime = false}, false);
            try
            {
                // The icon name becomes part of the resource name, e.g. "close" reads
                // valviRel.UI.Resources.Icon.close.svg.
                var drawingStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream($"valviRel.UI.Resources.Icon.{icon}.svg");
                var drawingGroup = svgReader.Read(drawingStream);

                if (drawingGroup == null) return null;

                // When are left with a single drawing group in the entire image, use that group instead
                if (drawingGroup.Children.Count == 1 && drawingGroup.Children[0] is DrawingGroup group) drawingGroup = group;

                var newDrawingCollection = new DrawingCollection();
                var clipBounds = drawingGroup.ClipGeometry.Bounds;
                // Each child is cast to GeometryDrawing, so a child of another drawing type
                // throws, and the catch below then returns null.
                foreach (GeometryDrawing drawing in drawingGroup.Children)
                {
                    if (drawing.Geometry is PathGeometry pathGeometry)
                    {
                        // In path markup, F1 means nonzero and F0 means even-odd, so the rebuilt
                        // geometry keeps the original fill rule.
                        var pathPrefix = new StringBuilder(pathGeometry.FillRule == FillRule.Nonzero ? "F1 " : "F0 ");
                        // Example: clip bounds from 0,0 to 24,24 give the prefix "F1 M24,24z M0,0z
                        // " before the figures.
                        pathPrefix.Append(string.Format(CultureInfo.InvariantCulture, "M{0},{1}z M0,0z ", clipBounds.Right, clipBounds.Bottom)); // Ensure the first figure does not conflict with the clip
                        pathPrefix.Append(pathGeometry.Figures.ToString(CultureInfo.InvariantCulture));
                        // The pen is null, so only fills are kept and any stroke of the original
                        // drawing is dropped.
                        newDrawingCollection.Add(new GeometryDrawing(brush ?? drawing.Brush, null, Geometry.Parse(pathPrefix.ToString())));
                    }
                    else
                    {
                        // Non-path geometries take the brush when given, else keep their own fill.
                        newDrawingCollection.Add(new GeometryDrawing(brush ?? drawing.Brush, null, drawing.Geometry));
                    }
                }

                // The update function returns the existing value, so the first image stored for a
                // key is kept and returned to later callers.
                return _Cache.AddOrUpdate((icon, brush), new DrawingImage(new DrawingGroup {Children = newDrawingCollection}), (key, value) => value);
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "Error creating SVG icon - {icon}", icon);
                return null;
            }
        }


        /// <summary>
        /// The key pairs the icon name with the override brush, and null is a key of its own.
        /// </summary>
        private static readonly ConcurrentDictionary<(string svgPath, Brush overridenBrush), DrawingImage> _Cache = new ConcurrentDictionary<(string, Brush), DrawingImage>();
    }
}
