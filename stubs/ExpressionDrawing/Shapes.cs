/*
 * STAND-IN for the two drawing shapes that DriveDetails.xaml takes from the drawing namespace
 * http://schemas.microsoft.com/expression/2010/drawing (no registry serves that assembly): Arc, a
 * ring segment from StartAngle to EndAngle (degrees clockwise from the top) of ArcThickness, and
 * RegularPolygon, a polygon of PointCount corners with its first corner at the top.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public enum UnitType
    {
        Pixel,
        Percent
    }

    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = Register("StartAngle", 0.0);
        public static readonly DependencyProperty EndAngleProperty = Register("EndAngle", 90.0);
        public static readonly DependencyProperty ArcThicknessProperty = Register("ArcThickness", 0.0);
        public static readonly DependencyProperty ArcThicknessUnitProperty = Register("ArcThicknessUnit", UnitType.Pixel);

        private static DependencyProperty Register(string name, object value)
        {
            return DependencyProperty.Register(name, value.GetType(), typeof(Arc),
                new FrameworkPropertyMetadata(value, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public double ArcThickness
        {
            get { return (double)GetValue(ArcThicknessProperty); }
            set { SetValue(ArcThicknessProperty, value); }
        }

        public UnitType ArcThicknessUnit
        {
            get { return (UnitType)GetValue(ArcThicknessUnitProperty); }
            set { SetValue(ArcThicknessUnitProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double radius = Math.Min(RenderSize.Width, RenderSize.Height) / 2;
                double inner = radius - (ArcThicknessUnit == UnitType.Percent ? radius * ArcThickness : ArcThickness);
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                bool large = Math.Abs(EndAngle - StartAngle) > 180;

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(At(center, radius, StartAngle), true, true);
                    context.ArcTo(At(center, radius, EndAngle), new Size(radius, radius), 0, large, SweepDirection.Clockwise, true, false);
                    context.LineTo(At(center, inner, EndAngle), true, false);
                    context.ArcTo(At(center, inner, StartAngle), new Size(inner, inner), 0, large, SweepDirection.Counterclockwise, true, false);
                }
                return geometry;
            }
        }

        internal static Point At(Point center, double radius, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }

    /// <summary>
    /// The library's RegularPolygon also has InnerRadius, which draws a star with inner points
    /// between the corners. This stub has only PointCount and always draws the plain polygon.
    /// </summary>
    public class RegularPolygon : Shape
    {
        public static readonly DependencyProperty PointCountProperty = DependencyProperty.Register(
            "PointCount", typeof(int), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(6, FrameworkPropertyMetadataOptions.AffectsRender));

        public int PointCount
        {
            get { return (int)GetValue(PointCountProperty); }
            set { SetValue(PointCountProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double radius = Math.Min(RenderSize.Width, RenderSize.Height) / 2;
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(Arc.At(center, radius, 0), true, true);
                    for (int i = 1; i < PointCount; i++)
                    {
                        context.LineTo(Arc.At(center, radius, 360.0 * i / PointCount), true, false);
                    }
                }
                return geometry;
            }
        }
    }
}
