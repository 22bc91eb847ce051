/*
 * Helpers for WriteableBitmap images that work in two steps: the sizing methods create an empty
 * target bitmap whose dimensions fit a rotation or zoom, and Rotate or Blit then fill that target
 * from the original's Pixels. The target must be sized by the matching helper, since Rotate and
 * Blit write by index without checking dimensions. GetRotationAngle turns a JPEG's EXIF
 * orientation into the angle those rotation helpers take.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using ExifLib;
using System.Windows.Media.Animation;

namespace PrivateCamera
{
    public class ImageHelper
    {
        public static WriteableBitmap GetEmptyWriteableBitmapAfterRotation(WriteableBitmap orig, double angle)
        {
            int width = orig.PixelWidth;
            int height = orig.PixelHeight;

            // Quarter and three-quarter turns swap width and height; every other angle keeps them.
            // Unlike Rotate, the angle is not reduced modulo 360 here, so 450 keeps the original
            // dimensions.
            if (angle > 0 && angle <= 90)
                return new WriteableBitmap(height, width);
            else if (angle > 90 && angle <= 180)
                return new WriteableBitmap(width, height);
            else if (angle > 180 && angle <= 270)
                return new WriteableBitmap(height, width);
            else
                return new WriteableBitmap(width, height);

        }


        /// <summary>
        /// Same branch rules as the WriteableBitmap overload, applied to a Size so the rotated
        /// dimensions are known without allocating a bitmap.
        /// </summary>
        public static Size GetEmptyWriteableBitmapAfterRotation(Size origSize, int angle)
        {
            int width = (int)origSize.Width;
            int height = (int)origSize.Height;
            Size size = new Size();
            if (angle > 0 && angle <= 90)
            {
                size.Width = height;
                size.Height = width;
            }
            else if (angle > 90 && angle <= 180)
            {
                size.Width = width;
                size.Height = height;
            }
            else if (angle > 180 && angle <= 270)
            {
                size.Width = height;
                size.Height = width;
            }
            else
            {
                size.Width = width;
                size.Height = height;
            }

            return size;
        }

        /// <summary>
        /// Returns the centred crop that shows the image magnified by zoomValue: for a 1000x800
        /// size at zoom 2 it is 500x400 placed at (250, 200).
        /// </summary>
        public static Rect GetZoomSize(Size origSize, double zoomValue)
        {
            int width = (int)origSize.Width;
            int height = (int)origSize.Height;

            int newWidth = (int)(width / zoomValue);
            int newHeight = (int)(height / zoomValue);

            int x = (width - newWidth) / 2;
            int y = (height - newHeight) / 2;

            return new Rect(x, y, newWidth, newHeight);
        }

        /// <summary>
        /// Sizes the target for Blit, which centres the crop itself; zoom 3 on a 1000-wide bitmap
        /// gives 333 columns after truncation.
        /// </summary>
        public static WriteableBitmap GetZoomWriteableBitmap(WriteableBitmap origWriteableBitmap, double zoomValue)
        {

            int width = (int)(origWriteableBitmap.PixelWidth / zoomValue);
            int height = (int)(origWriteableBitmap.PixelHeight / zoomValue);

            return new WriteableBitmap(width, height);
        }

        public static double GetRotationAngle(Stream imageStream)
        {
            // Rewinds the stream so the EXIF reader starts from the beginning of the image even if
            // the stream was read before.
            imageStream.Position = 0;
            JpegInfo info = ExifReader.ReadJpeg(imageStream, string.Empty);

            double rotationAngle = 0;
            // The switch has no default, so any orientation not listed, such as the mirrored ones,
            // leaves the angle at 0.
            switch (info.Orientation)
            {
                case ExifOrientation.TopLeft:
                    rotationAngle = 0;
                    break;
                case ExifOrientation.TopRight:
                    rotationAngle = 90;
                    break;
                case ExifOrientation.BottomRight:
                    rotationAngle = 180;
                    break;
                case ExifOrientation.BottomLeft:
                    rotationAngle = 270;
                    break;
                case ExifOrientation.Undefined:
                    rotationAngle = 0;
                    break;
            }
            return rotationAngle;

        }

        public static void Blit(WriteableBitmap orig, WriteableBitmap blittedImage)
        {
            int width = orig.PixelWidth;
            int height = orig.PixelHeight;
            int newWidth = blittedImage.PixelWidth;
            int newHeight = blittedImage.PixelHeight;

            // The crop is centred, with odd leftovers truncated: 1000 source columns and 333
            // target columns give left = 333.5, truncated to 333.
            int left = (int)((width - newWidth) / 2.0);
            int top = (int)((height - newHeight) / 2.0);

            for (int i = 0; i < newHeight; i++)
            {
                int origIndex = (i + top) * width + left;
                int newIndex = i * newWidth;
                // Copies one full target row per iteration from the matching source row offset by
                // top and left.
                Array.Copy(orig.Pixels, origIndex, blittedImage.Pixels, newIndex, newWidth);
            }
        }

        /// <summary>
        /// rotatedImage must come from GetEmptyWriteableBitmapAfterRotation with the same angle.
        /// Angles between the quarter turns snap up to the next one, so 45 acts as 90.
        /// </summary>
        public static void Rotate(WriteableBitmap orig, WriteableBitmap rotatedImage, double angle)
        {
            int width = orig.PixelWidth;
            int height = orig.PixelHeight;

            int rotatedIndex = 0;
            angle = angle % 360;
            if (angle > 0 && angle <= 90)
            {

                // Same traversal as ImageData.Rotate: clockwise, with output row i built from
                // source column i read bottom to top.
                for (int i = 0; i < width; i++)
                {
                    for (int j = height - 1; j >= 0; j--)
                    {
                        int origIndex = j * width + i;
                        rotatedImage.Pixels[rotatedIndex] = orig.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }

            }
            else if (angle > 90 && angle <= 180)
            {
                for (int i = height - 1; i >= 0; i--)
                {
                    for (int j = width - 1; j >= 0; j--)
                    {
                        int origIndex = i * width + j;
                        rotatedImage.Pixels[rotatedIndex] = orig.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }


            }
            else if (angle > 180 && angle <= 270)
            {
                for (int i = width - 1; i >= 0; i--)
                {
                    for (int j = 0; j < height; j++)
                    {
                        int origIndex = j * width + i;
                        rotatedImage.Pixels[rotatedIndex] = orig.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }

            }
            else
            {
                // The copy needs rotatedImage.Pixels to be at least as long as orig.Pixels.
                Array.Copy(orig.Pixels, rotatedImage.Pixels, orig.Pixels.Length);
            }


        }

    }
}
