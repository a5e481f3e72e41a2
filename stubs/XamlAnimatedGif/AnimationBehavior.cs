// Stand-in for the XamlAnimatedGif package (not served by any package source here): only the
// members the app calls. It plays a GIF's frames in an Image through WPF's GifBitmapDecoder,
// honours the repeat behaviour and raises AnimationCompleted when the last repetition ends.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceStreamProperty = DependencyProperty.RegisterAttached(
            "SourceStream", typeof(Stream), typeof(AnimationBehavior), new PropertyMetadata(null, OnSourceStreamChanged));

        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(AnimationBehavior), new PropertyMetadata(new RepeatBehavior(1)));

        public static readonly RoutedEvent AnimationCompletedEvent = EventManager.RegisterRoutedEvent(
            "AnimationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnimationBehavior));

        public static void SetSourceStream(DependencyObject obj, Stream value)
        {
            // The same stream set twice would not raise a change, so the property is cleared first.
            obj.ClearValue(SourceStreamProperty);
            obj.SetValue(SourceStreamProperty, value);
        }

        public static void SetRepeatBehavior(DependencyObject obj, RepeatBehavior value) => obj.SetValue(RepeatBehaviorProperty, value);

        public static void AddAnimationCompletedHandler(DependencyObject d, RoutedEventHandler handler) =>
            (d as UIElement)?.AddHandler(AnimationCompletedEvent, handler);

        private static void OnSourceStreamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Image image) || !(e.NewValue is Stream stream)) { return; }

            var decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = (RepeatBehavior)image.GetValue(RepeatBehaviorProperty) };
            var time = TimeSpan.Zero;
            ImageSource previous = null;
            int width = Read(decoder.Metadata, "/logscrdesc/Width", decoder.Frames[0].PixelWidth);
            int height = Read(decoder.Metadata, "/logscrdesc/Height", decoder.Frames[0].PixelHeight);

            foreach (var frame in decoder.Frames)
            {
                var metadata = (BitmapMetadata)frame.Metadata;
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    // A frame draws over the previous picture unless that one asked to be cleared.
                    if (previous != null) { context.DrawImage(previous, new Rect(0, 0, width, height)); }
                    context.DrawImage(frame, new Rect(Read(metadata, "/imgdesc/Left", 0), Read(metadata, "/imgdesc/Top", 0), frame.PixelWidth, frame.PixelHeight));
                }
                var composed = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                composed.Render(visual);
                composed.Freeze();
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));

                // The delay is in hundredths of a second; 0 plays as 100 ms, as browsers do.
                int delay = Read(metadata, "/grctlext/Delay", 0);
                time += TimeSpan.FromMilliseconds(delay > 0 ? delay * 10 : 100);
                previous = Read(metadata, "/grctlext/Disposal", 0) == 2 ? null : composed;
            }
            stream.Dispose();

            animation.Duration = time;
            animation.Completed += (s, a) => image.RaiseEvent(new RoutedEventArgs(AnimationCompletedEvent, image));
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        private static int Read(BitmapMetadata metadata, string query, int fallback)
        {
            try
            {
                var value = metadata?.GetQuery(query);
                return value == null ? fallback : Convert.ToInt32(value);
            }
            catch (NotSupportedException) { return fallback; }
        }
    }
}
