using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValsaLix.NewRecordingStudio.View
{
    /// <summary>
    /// A circular sector centred at (CentreX, CentreY) that starts at twelve o'clock and sweeps
    /// Angle degrees clockwise; 360 or more is the whole disc. It takes no room in layout, so a
    /// radius beyond the parent's size does not grow the parent.
    /// </summary>
    public class Pie : Shape
    {
        public static readonly DependencyProperty CentreXProperty = DependencyProperty.Register("CentreX", typeof(double), typeof(Pie),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CentreYProperty = DependencyProperty.Register("CentreY", typeof(double), typeof(Pie),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(Pie),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Pie),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double CentreX
        {
            get { return (double)GetValue(CentreXProperty); }
            set { SetValue(CentreXProperty, value); }
        }

        public double CentreY
        {
            get { return (double)GetValue(CentreYProperty); }
            set { SetValue(CentreYProperty, value); }
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// The sweep in degrees, clockwise from twelve o'clock.
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, 0);
        }

        // Draws the current geometry on every render, so a change of the properties above needs
        // no new layout pass.
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = Stroke == null ? null : new Pen(Stroke, StrokeThickness);
            drawingContext.DrawGeometry(Fill, pen, DefiningGeometry);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var centre = new Point(CentreX, CentreY);
                if (Angle <= 0 || Radius <= 0)
                {
                    return Geometry.Empty;
                }
                if (Angle >= 360)
                {
                    return new EllipseGeometry(centre, Radius, Radius);
                }

                double radians = Angle * Math.PI / 180;
                var start = new Point(CentreX, CentreY - Radius);
                var end = new Point(CentreX + Radius * Math.Sin(radians), CentreY - Radius * Math.Cos(radians));
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(centre, true, true);
                    context.LineTo(start, false, false);
                    context.ArcTo(end, new Size(Radius, Radius), 0, Angle > 180, SweepDirection.Clockwise, false, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
