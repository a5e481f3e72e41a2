/*
 * Draws a loading indicator. The constructor starts an endless rotation of the whole control about
 * its centre. OnRender draws a three-quarter ring in the Foreground brush, sized to the smaller
 * side. Because the angle animates the render transform, WPF turns the drawn ring without
 * rebuilding its geometry for each frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Torsalor.Updater.Controls
{
    /// <summary>
    /// A plain spinning indicator: an open ring in the Foreground brush, turning once a second.
    /// </summary>
    public class ProgressSpinner : Control
    {
        static ProgressSpinner()
        {
            // Sets a default size of 32 by 32 when no Width or Height is given; a local value or
            // style still wins.
            WidthProperty.OverrideMetadata(typeof(ProgressSpinner), new FrameworkPropertyMetadata(32.0));
            HeightProperty.OverrideMetadata(typeof(ProgressSpinner), new FrameworkPropertyMetadata(32.0));
        }

        public ProgressSpinner()
        {
            var rotation = new RotateTransform();
            RenderTransform = rotation;
            // Uses the centre, in relative coordinates, as the pivot; otherwise the ring would
            // swing round the top-left corner.
            RenderTransformOrigin = new Point(0.5, 0.5);
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            const double thickness = 3;
            // Insets the ring by the pen thickness: at 32 by 32 the radius is 16 - 3 = 13. A side
            // of 6 or less gives a radius of 0 or below, and nothing is drawn.
            var radius = Math.Min(ActualWidth, ActualHeight) / 2 - thickness;
            if (radius <= 0)
            { return; }
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // Three quarters of a circle, from the top clockwise round to the left.
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                // isLargeArc true picks the 270° way round between the two points rather than the
                // 90° one.
                context.ArcTo(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, new Pen(Foreground, thickness), geometry);
        }
    }
}
