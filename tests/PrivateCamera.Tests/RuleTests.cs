/*
 * Checks the image, storage and gallery rules directly, with no page shown. Rotation and zoom are
 * tested on small arrays of known numbers, so each output pixel can be traced by hand. The storage
 * tests write through Helper and read the raw bytes back both decrypted and not. The view model
 * tests build a PhotoViewModel directly and call its navigation and loading methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using SkiaSharp;
using Xunit;

namespace PrivateCamera.Tests
{
    /// <summary>The rules that the jobs rest on, checked without a page.</summary>
    public class RuleTests : PhoneTest
    {
        /// <summary>
        /// On the 3x2 grid, 90 degrees clockwise gives a 2x3 result: its first row is the left
        /// column read from the bottom (3, 0), then the middle column (4, 1), then the right (5,
        /// 2).
        /// </summary>
        [Theory]
        [InlineData(90, 2, 3, new[] { 3, 0, 4, 1, 5, 2 })]
        [InlineData(180, 3, 2, new[] { 5, 4, 3, 2, 1, 0 })]
        [InlineData(270, 2, 3, new[] { 2, 5, 1, 4, 0, 3 })]
        public void RotateTurnsClockwiseAndSwapsTheSizeOnQuarterTurns(int angle, int width, int height, int[] expected)
        {
            // 3x2: row 0 is 0 1 2, row 1 is 3 4 5.
            var data = new ImageData { Width = 3, Height = 2, Pixels = new[] { 0, 1, 2, 3, 4, 5 } }.Rotate(angle);
            // The same turn goes through the bitmap path: an empty bitmap of the turned size is
            // made first, and Rotate then fills it.
            var bitmap = new WriteableBitmap(3, 2);
            Array.Copy(new[] { 0, 1, 2, 3, 4, 5 }, bitmap.Pixels, 6);
            var rotated = ImageHelper.GetEmptyWriteableBitmapAfterRotation(bitmap, angle);
            ImageHelper.Rotate(bitmap, rotated, angle);

            Assert.Equal(new[] { width, height }, new[] { data.Width, data.Height });
            Assert.Equal(expected, data.Pixels);
            Assert.Equal(new[] { width, height }, new[] { rotated.PixelWidth, rotated.PixelHeight });
            Assert.Equal(expected, rotated.Pixels);
            // The Size overload must give the same turned size without any pixels.
            Assert.Equal(new Size(width, height), ImageHelper.GetEmptyWriteableBitmapAfterRotation(new Size(3, 2), angle));
        }

        /// <summary>
        /// Zooming a 4x4 grid by 2 keeps the 2x2 centre, offset (4 - 2) / 2 = 1 on each axis, so
        /// pixels 5, 6, 9 and 10 remain.
        /// </summary>
        [Fact]
        public void BlitIntoTheZoomedBitmapKeepsTheCentre()
        {
            var bitmap = new WriteableBitmap(4, 4);
            Array.Copy(Enumerable.Range(0, 16).ToArray(), bitmap.Pixels, 16);
            var zoomed = ImageHelper.GetZoomWriteableBitmap(bitmap, 2);
            ImageHelper.Blit(bitmap, zoomed);

            Assert.Equal(2, zoomed.PixelWidth);
            Assert.Equal(new[] { 5, 6, 9, 10 }, zoomed.Pixels);
            Assert.Equal(new Rect(1, 1, 2, 2), ImageHelper.GetZoomSize(new Size(4, 4), 2));
        }

        /// <summary>
        /// Orientations 1, 3, 6 and 8 map to 0, 180, 90 and 270 degrees.
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(3, 180)]
        [InlineData(6, 90)]
        [InlineData(8, 270)]
        public void TheRotationAngleFollowsTheExifOrientation(int orientation, double angle)
        {
            var jpeg = new MemoryStream(Jpeg(8, 6, (x, y) => SKColors.Gray, orientation));
            // Position 3 falls on the second byte of the EXIF marker that Jpeg inserts after the
            // two start bytes, so the stream is not read from its start.
            jpeg.Position = 3;

            Assert.Equal(angle, ImageHelper.GetRotationAngle(jpeg));
        }

        [Fact]
        public void TheScaleFactorIsTheNewFingerDistanceOverTheOld()
        {
            Point a = new Point(0, 0), b = new Point(100, 0);

            // Fingers going from 100 apart to 150 apart give 1.5, and to 50 apart give 0.5.
            Assert.Equal(1.5f, PinchZoom.GetScaleFactor(new Point(0, 0), new Point(150, 0), a, b));
            Assert.Equal(0.5f, PinchZoom.GetScaleFactor(new Point(25, 0), new Point(75, 0), a, b));
            // New fingers at one point, a distance of zero, give 1 and not 0.
            Assert.Equal(1f, PinchZoom.GetScaleFactor(new Point(50, 0), new Point(50, 0), a, b));
        }

        [Fact]
        public void APictureIsStoredEncryptedAndReadBackEqual()
        {
            var picture = Jpeg(8, 6, (x, y) => SKColors.Red);
            // The stream starts at position 5, yet the decrypted copy equals the whole picture, so
            // saving does not depend on that position.
            Helper.SavePicture(new MemoryStream(picture) { Position = 5 }, "a.photo");

            Assert.NotEqual(picture, Helper.ReadBytesFromIsf("a.photo", false));
            Assert.Equal(picture, Helper.ReadBytesFromIsf("a.photo", true));
            // Reading a name that was never stored gives null.
            Assert.Null(Helper.ReadBytesFromIsf("missing.photo", true));
        }

        [Fact]
        public void DeletingEitherNameDeletesThePairTheThumbnailTenSecondsLater()
        {
            Helper.SaveBytesToIsf(new byte[] { 1 }, "a.photo", true);
            Helper.SaveBytesToIsf(new byte[] { 2 }, "a.tn", true);
            // Deleting by the thumbnail name removes the photo at once and leaves the thumbnail
            // for now.
            Helper.DeletePicture("a.tn");

            Assert.Equal(new[] { "a.tn" }, Stored("a.*"));
            // Eleven seconds leaves one second beyond the ten-second delay.
            Thread.Sleep(11000);
            Assert.Empty(Stored("a.*"));
        }

        [Fact]
        public void NextAndPreviousWrapAtBothEnds()
        {
            var model = new PhotoViewModel();
            // With an empty list, moving leaves no photo and an empty position text.
            model.GetNext();
            Assert.Null(model.Photo);
            Assert.Equal("", model.SlidePos);

            foreach (var name in new[] { "a", "b", "c" }) model.PhotoFiles.Add(new PhotoListItemViewModel { BigFile = name });
            // From no photo, previous wraps to the last photo; next from the last wraps to the
            // first, and previous from the first wraps back to the last.
            model.GetPrevious();
            Assert.Equal("c", model.Photo.BigFile);
            Assert.Equal("3/3", model.SlidePos);
            model.GetNext();
            Assert.Equal("a", model.Photo.BigFile);
            Assert.Equal("1/3", model.SlidePos);
            model.GetPrevious();
            Assert.Equal("3/3", model.SlidePos);
        }

        [Fact]
        public void LoadDataListsNewestFirstAndInTrialOnlyTen()
        {
            // Twelve files saved 20 ms apart so each one has a distinct time.
            for (int i = 0; i < 12; i++)
            {
                Helper.SaveBytesToIsf(new byte[] { 1 }, "p" + i.ToString("00") + ".photo", true);
                Thread.Sleep(20);
            }
            var model = new PhotoViewModel();
            model.LoadData();

            Assert.Equal(10, model.PhotoCount);
            // p10 and p11 are left out: the ten listed are p00 to p09, newest first, each paired
            // with a thumbnail name ending in .tn instead of .photo.
            Assert.Equal("p09.photo", model.PhotoFiles[0].BigFile);
            Assert.Equal("p09.tn", model.PhotoFiles[0].SmallFile);
            Assert.Equal("p00.photo", model.PhotoFiles[9].BigFile);
            // With no security file stored, the password reads as empty.
            Assert.Equal("", model.Password);
        }
    }
}
