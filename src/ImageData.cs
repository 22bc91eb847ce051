/*
 * ImageData holds a bitmap as a flat row-major int array with its width and height, and produces
 * new images from it by quarter-turn rotation or rectangular cropping. Neither operation changes
 * the source: each allocates a fresh ImageData and array, so callers keep both images.
 */
using System;
using System.Windows;

namespace PrivateCamera
{
    public class ImageData
    {
        public int Width;

        public int Height;

        /// <summary>
        /// Row-major: the pixel at column x, row y sits at index y * Width + x, so Pixels.Length is
        /// expected to equal Width * Height.
        /// </summary>
        public int[] Pixels;

        /// <summary>
        /// The output is written strictly in order through rotatedIndex, so each branch loops in
        /// the output's own row-major order and looks up the matching source pixel.
        /// </summary>
        public ImageData Rotate(int angle)
        {
            ImageData rotatedImage = new ImageData();
            rotatedImage.Pixels = new int[this.Pixels.Length];
            int rotatedIndex = 0;
            // C# keeps the sign of the dividend, so -90 stays -90 and falls to the copy branch,
            // while 450 becomes 90.
            angle = angle % 360;
            if (angle > 0 && angle <= 90)
            {
                rotatedImage.Width = this.Height;
                rotatedImage.Height = this.Width;


                // Output row i is source column i read bottom to top, a clockwise quarter turn: a
                // 2x3 source "a b / c d / e f" becomes the 3x2 image "e c a / f d b".
                for (int i = 0; i < this.Width; i++)
                {
                    for (int j = this.Height - 1; j >= 0; j--)
                    {
                        int origIndex = j * this.Width + i;
                        rotatedImage.Pixels[rotatedIndex] = this.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }

            }
            else if (angle > 90 && angle <= 180)
            {
                rotatedImage.Width = this.Width;
                rotatedImage.Height = this.Height;
                // Reading every source pixel backwards from the last index gives a half turn with
                // unchanged dimensions.
                for (int i = this.Height - 1; i >= 0; i--)
                {
                    for (int j = this.Width - 1; j >= 0; j--)
                    {
                        int origIndex = i * this.Width + j;
                        rotatedImage.Pixels[rotatedIndex] = this.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }


            }
            else if (angle > 180 && angle <= 270)
            {
                rotatedImage.Width = this.Height;
                rotatedImage.Height = this.Width;
                // Output rows are source columns taken right to left, each read top to bottom,
                // which is a counter-clockwise quarter turn.
                for (int i = this.Width - 1; i >= 0; i--)
                {
                    for (int j = 0; j < this.Height; j++)
                    {
                        int origIndex = j * this.Width + i;
                        rotatedImage.Pixels[rotatedIndex] = this.Pixels[origIndex];
                        rotatedIndex++;
                    }
                }

            }
            else
            {
                // Zero, multiples of 360 and negative angles all end here with an unchanged copy.
                rotatedImage.Width = this.Width;
                rotatedImage.Height = this.Height;

                Array.Copy(this.Pixels, rotatedImage.Pixels, this.Pixels.Length);
            }

            return rotatedImage;
        }


        public ImageData Blit(Rect rect)
        {
            ImageData blittedImage = new ImageData();

            // The double rect values are truncated toward zero, so a 10.9-wide rect yields 10
            // columns.
            blittedImage.Width = (int)rect.Width;
            blittedImage.Height = (int)rect.Height;
            blittedImage.Pixels = new int[blittedImage.Width * blittedImage.Height];
            int left = (int)rect.X;
            int top = (int)rect.Y;

            for (int i = 0; i < blittedImage.Height; i++)
            {
                // One Array.Copy per output row; a rect reaching past the source bounds makes
                // Array.Copy throw.
                Array.Copy(this.Pixels, (i + top) * this.Width + left, blittedImage.Pixels, i * blittedImage.Width, blittedImage.Width);
            }

            return blittedImage;
        }
    }

}
