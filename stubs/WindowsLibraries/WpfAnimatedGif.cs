// Stand-in for WpfAnimatedGif: only ImageBehavior.SetAnimatedSource, which the Windows program calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        /// <summary>
        /// Shows the image; a GIF with more than one frame plays its frames in a loop.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = value;

            var bitmap = value as BitmapImage;
            if (bitmap?.UriSource == null || !bitmap.UriSource.ToString().EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            var decoder = new GifBitmapDecoder(bitmap.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
            {
                return;
            }
            // Every frame lasts a fixed 100 ms and the loop never ends in this stub.
            // WpfAnimatedGif takes each frame's delay and the repeat count from the GIF itself.
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever, Duration = TimeSpan.FromMilliseconds(100 * decoder.Frames.Count) };
            foreach (var (frame, i) in decoder.Frames.Select((f, i) => (f, i)))
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100 * i))));
            }
            image.BeginAnimation(Image.SourceProperty, animation);
        }
    }
}
