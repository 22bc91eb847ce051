// Stand-in for Silverlight for Windows Phone's System.Windows.Media, .Imaging and .Animation, and the
// phone's PictureDecoder: transforms, brushes and colours as plain values; bitmaps as premultiplied
// ARGB pixels, decoded, scaled and encoded through SkiaSharp; WriteableBitmap.Render draws an Image's
// pixels and a TextBlock's text (SkiaSharp's default typeface), nothing else; storyboards only record
// that they run.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media
{
    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get { return Get<double>(); } set { Set(value); } }
        public double ScaleX { get { return Get(1.0); } set { Set(value); } }
        public double ScaleY { get { return Get(1.0); } set { Set(value); } }
        public double TranslateX { get { return Get<double>(); } set { Set(value); } }
        public double TranslateY { get { return Get<double>(); } set { Set(value); } }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get; set; }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    /// <summary>Shows the camera's viewfinder; giving it the camera starts the camera.</summary>
    public class VideoBrush : Brush
    {
        internal Microsoft.Devices.PhotoCamera Camera;

        public void SetSource(Microsoft.Devices.PhotoCamera camera)
        {
            Camera = camera;
            camera.Start();
        }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject { }

    /// <summary>Begin and Stop only record that the animation runs.</summary>
    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }
        internal bool IsRunning { get; private set; }

        public void Begin() { IsRunning = true; }

        public void Stop() { IsRunning = false; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation }

    /// <summary>A picture as premultiplied ARGB pixels, row by row.</summary>
    public class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            PhoneStandIn.Pictures.Decode(this, streamSource, int.MaxValue, int.MaxValue);
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        /// <summary>An image by its path, as the XAML names an icon; it has no pixels here.</summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.pixels, pixels, pixels.Length);
        }

        public int[] Pixels { get { return pixels; } }

        /// <summary>Draws an Image or a TextBlock, moved by the TranslateTransform given; any other element draws nothing.</summary>
        public void Render(UIElement element, Transform transform)
        {
            // This stub takes only a TranslateTransform: any other Transform fails the cast and a
            // null one fails on reading X, while Silverlight accepts any Transform or null.
            PhoneStandIn.Pictures.Render(this, element, (TranslateTransform)transform);
        }

        /// <summary>
        /// In this stub Invalidate does nothing, unlike Silverlight, where it makes the bitmap
        /// redraw with its changed Pixels.
        /// </summary>
        public void Invalidate() { }
    }

    public static class Extensions
    {
        /// <summary>Scales the bitmap to the size given and writes it as a JPEG at the quality given.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            PhoneStandIn.Pictures.Encode(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, targetStream, targetWidth, targetHeight, quality);
        }
    }
}

namespace Microsoft.Phone
{
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;

    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            return DecodeJpeg(source, int.MaxValue, int.MaxValue);
        }

        /// <summary>Scaled down to fit within the maximum width and height, aspect kept.</summary>
        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            var bitmap = new WriteableBitmap(0, 0);
            PhoneStandIn.Pictures.Decode(bitmap, source, maxPixelWidth, maxPixelHeight);
            return bitmap;
        }
    }
}

namespace PhoneStandIn
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>The phone's image codecs, through SkiaSharp.</summary>
    internal static class Pictures
    {
        internal static void Decode(BitmapSource target, Stream source, int maxWidth, int maxHeight)
        {
            var memory = new MemoryStream();
            source.CopyTo(memory);
            using (var decoded = SKBitmap.Decode(memory.ToArray()))
            {
                if (decoded == null) throw new ArgumentException("The stream holds no picture this phone can read.");
                var scale = Math.Min(1.0, Math.Min((double)maxWidth / decoded.Width, (double)maxHeight / decoded.Height));
                var info = new SKImageInfo(Math.Max(1, (int)(decoded.Width * scale)), Math.Max(1, (int)(decoded.Height * scale)), SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var converted = decoded.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)))
                {
                    target.PixelWidth = info.Width;
                    target.PixelHeight = info.Height;
                    target.pixels = MemoryMarshal.Cast<byte, int>(converted.GetPixelSpan()).ToArray();
                }
            }
        }

        internal static void Encode(int[] pixels, int width, int height, Stream target, int targetWidth, int targetHeight, int quality)
        {
            using (var bitmap = Bitmap(pixels, width, height))
            {
                var info = new SKImageInfo(Math.Max(1, targetWidth), Math.Max(1, targetHeight), SKColorType.Bgra8888, SKAlphaType.Premul);
                using (var scaled = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)))
                    scaled.Encode(target, SKEncodedImageFormat.Jpeg, quality);
            }
        }

        /// <summary>An Image at its pixel size, or a TextBlock's text in its Foreground's colour at its FontSize, on the top line.</summary>
        internal static void Render(WriteableBitmap target, UIElement element, TranslateTransform transform)
        {
            using (var bitmap = Bitmap(target.pixels, target.PixelWidth, target.PixelHeight))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Translate((float)transform.X, (float)transform.Y);
                    var source = element is Image ? ((Image)element).Source as BitmapSource : null;
                    var text = element as TextBlock;
                    if (source != null)
                    {
                        using (var picture = Bitmap(source.pixels, source.PixelWidth, source.PixelHeight))
                            canvas.DrawBitmap(picture, 0, 0);
                    }
                    else if (text != null)
                    {
                        var color = ((SolidColorBrush)text.Foreground).Color;
                        using (var font = new SKFont(SKTypeface.Default, (float)text.FontSize) { Embolden = text.FontWeight.IsBold })
                        using (var paint = new SKPaint { Color = new SKColor(color.R, color.G, color.B, color.A), IsAntialias = true })
                        {
                            var x = text.TextAlignment == TextAlignment.Right ? (float)text.Width - font.MeasureText(text.Text) : 0;
                            canvas.DrawText(text.Text, x, -font.Metrics.Ascent, SKTextAlign.Left, font, paint);
                        }
                    }
                }
                MemoryMarshal.Cast<byte, int>(bitmap.GetPixelSpan()).CopyTo(target.pixels);
            }
        }

        private static SKBitmap Bitmap(int[] pixels, int width, int height)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            MemoryMarshal.AsBytes(pixels.AsSpan()).CopyTo(bitmap.GetPixelSpan());
            return bitmap;
        }
    }
}
