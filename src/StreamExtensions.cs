/*
 * Turns an image stream into a WriteableBitmap, either through the phone JPEG decoder or through a
 * BitmapImage.
 */
using System.IO;
using System.Windows.Media.Imaging;
using ExifLib;
using Microsoft.Phone;

namespace PrivateCamera
{
    public static class StreamExtensions
	{
		public static WriteableBitmap DecodeToWriteableBitmap(this Stream imageStream)
		{
		    return PictureDecoder.DecodeJpeg(imageStream);
		}

        public static WriteableBitmap DecodeToWriteableBitmap(this Stream imageStream, int max)
        {
            // max is passed as both the width limit and the height limit.
            return PictureDecoder.DecodeJpeg(imageStream, max, max);
        }

        public static WriteableBitmap ToWriteableBitmap(this Stream imageStream)
        {
            // Uses BitmapImage instead of the JPEG decoder.
            var src = new BitmapImage();
            src.SetSource(imageStream);
            return new WriteableBitmap(src);
        }
	}
}
