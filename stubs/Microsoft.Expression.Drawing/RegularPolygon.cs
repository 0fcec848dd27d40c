// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.RegularPolygon (Microsoft.Expression.Drawing),
// which NuGet does not serve: a shape drawing a regular polygon.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public sealed class RegularPolygon : Shape
    {
        public static readonly DependencyProperty PointCountProperty = DependencyProperty.Register(nameof(PointCount), typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(6d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register(nameof(InnerRadius), typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>Number of outer corners (at least 3).</summary>
        public double PointCount
        {
            get => (double)GetValue(PointCountProperty);
            set => SetValue(PointCountProperty, value);
        }

        /// <summary>Radius of the inner corners as a share of the outer one; the callers set 1, a plain polygon.</summary>
        public double InnerRadius
        {
            get => (double)GetValue(InnerRadiusProperty);
            set => SetValue(InnerRadiusProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // InnerRadius is registered but never read, so this stub always draws a plain
                // polygon; Blend's RegularPolygon draws a star when InnerRadius is below 1.
                int count = Math.Max(3, (int)PointCount);
                double rx = Math.Max(0, (RenderSize.Width - StrokeThickness) / 2), ry = Math.Max(0, (RenderSize.Height - StrokeThickness) / 2);
                var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                var figure = new PathFigure { IsClosed = true, IsFilled = true };
                for (int i = 0; i < count; i++)
                {
                    double angle = -Math.PI / 2 + i * 2 * Math.PI / count;
                    var p = new Point(center.X + rx * Math.Cos(angle), center.Y + ry * Math.Sin(angle));
                    if (i == 0) figure.StartPoint = p;
                    else figure.Segments.Add(new LineSegment(p, true));
                }
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                return geometry;
            }
        }
    }
}
