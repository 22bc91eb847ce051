// Stand-in for ExifLib: reads a JPEG's EXIF orientation through SkiaSharp.
using System.IO;
using SkiaSharp;

namespace ExifLib
{
    public enum ExifOrientation { Undefined = 0, TopLeft = 1, BottomRight = 3, TopRight = 6, BottomLeft = 8 }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; internal set; }
    }

    public static class ExifReader
    {
        /// <summary>TopRight is a quarter turn clockwise (EXIF 6), BottomLeft three quarters (EXIF 8).</summary>
        public static JpegInfo ReadJpeg(Stream stream, string name)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            using (var data = SKData.CreateCopy(memory.ToArray()))
            using (var codec = SKCodec.Create(data))
            {
                var origin = codec == null ? 0 : (int)codec.EncodedOrigin;
                return new JpegInfo { Orientation = origin == 1 || origin == 3 || origin == 6 || origin == 8 ? (ExifOrientation)origin : ExifOrientation.Undefined };
            }
        }
    }
}
