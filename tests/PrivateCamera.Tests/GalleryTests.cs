/*
 * Drives the gallery list, the single-photo page and the picture import through Do commands such
 * as "bar import" and "tap imgPhoto 1". Each test checks the printed list, the files left in
 * storage and the bytes written to the camera roll. Most tests start from Import, which boots,
 * opens the gallery and imports the given JPEGs so that the last one given is listed first. Three
 * solid-colour pictures of different shapes let each list entry and each opened photo be
 * recognised by its printed size.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SkiaSharp;
using Xunit;

namespace PrivateCamera.Tests
{
    /// <summary>The gallery, the single photo and the import, driven as the phone drives them.</summary>
    public class GalleryTests : PhoneTest
    {
        /// <summary>
        /// The landscape pictures show as 151x113 thumbnails and the portrait one as 113x151, and
        /// each opened photo prints its full size.
        /// </summary>
        private static readonly byte[] Wide = Jpeg(800, 600, (x, y) => SKColors.Red);
        private static readonly byte[] Tall = Jpeg(600, 800, (x, y) => SKColors.Green);
        private static readonly byte[] Small = Jpeg(400, 300, (x, y) => SKColors.Blue);

        /// <summary>Opens the gallery and imports the pictures in turn, so the last is the newest.</summary>
        private string Import(params byte[][] pictures)
        {
            Boot();
            Do("tap btnList");
            // Each picture's scene file is passed as the answer to the import's picker, and the
            // printed screens of all the imports are joined together.
            return string.Concat(pictures.Select(p => Do("bar import", SceneFile(p))));
        }

        [Fact]
        public void TheGalleryListsNewestFirstWithThumbnailsTurnsAndZooms()
        {
            var screen = Import(Wide, Tall, Small);

            // Imported Wide, Tall and then Small, the list reads Small, Tall, Wide, which gives
            // the thumbnails 151x113, 113x151 and 151x113.
            Assert.Contains("photoListBoxVertical: 3 items\n  1. imgPhoto: 151x113\n  1. chkSelected: [ ]\n  2. imgPhoto: 113x151\n  2. chkSelected: [ ]\n  3. imgPhoto: 151x113", screen);
            screen = Do("turn landscape");
            Assert.Contains("photoListBoxHorizantal: 3 items\n  1. btnPhoto: [151x113]", screen);
            Assert.DoesNotContain("photoListBoxVertical", screen);
            Assert.Contains("ContentPanel: scale 1.5,1.5", Do("pinch photoListBoxHorizantal 1.5"));
        }

        [Fact]
        public void APhotoOpensAndNextPreviousAndFlickStepThroughItWrapping()
        {
            Import(Wide, Tall, Small);

            // Entry 1 is Small (400x300); next goes to Tall, and two steps back wrap from 1/3
            // round to Wide at 3/3.
            Assert.Contains("imgPhoto: 400x300\ntextBlock: 1/3", Do("tap imgPhoto 1"));
            Assert.Contains("imgPhoto: 600x800\ntextBlock: 2/3", Do("bar next"));
            Do("bar previous");
            Assert.Contains("imgPhoto: 800x600\ntextBlock: 3/3", Do("bar previous"));
            // A positive flick steps forward and wraps from 3/3 to 1/3; a negative one steps back
            // and wraps again.
            Assert.Contains("imgPhoto: 400x300\ntextBlock: 1/3", Do("flick ContentPanel 500"));
            Assert.Contains("imgPhoto: 800x600\ntextBlock: 3/3", Do("flick ContentPanel -500"));
            Assert.Contains("imgPhoto: 800x600 scale 2,2 offset 0,0", Do("pinch ContentPanel 2"));
            Assert.Contains("imgPhoto: 800x600 scale 2,2 offset 30,-10", Do("drag ContentPanel 30 -10"));
            Do("turn landscape");
            Do("back");
            // After turning to landscape and going back, the list shows btnPhoto entries, and the
            // second of them opens 2/3.
            Assert.Contains("textBlock: 2/3", Do("tap btnPhoto 2"));

            // A photo that cannot be read stays stored, and the loading overlay closes.
            Do("back");
            // Three unencrypted bytes overwrite the newest photo, so that photo can no longer be
            // read.
            Helper.SaveBytesToIsf(new byte[] { 1, 2, 3 }, App.ViewModel.PhotoFiles[0].BigFile, false);
            Assert.DoesNotContain("(progress)", Do("tap btnPhoto 1"));
            Assert.Equal(3, Stored("*.photo").Length);
        }

        [Fact]
        public void TheSinglePhotoIsExportedDecryptedAndDeletedOnOk()
        {
            Import(Wide, Small);
            // Of Wide and Small imported in that order, entry 2 is Wide.
            Do("tap imgPhoto 2");

            Assert.Contains("The photo has been exported to Camera Roll", Do("bar export"));
            // The exported file must equal the imported JPEG byte for byte, so the export only
            // decrypts and does not re-encode.
            Assert.Equal(Wide, File.ReadAllBytes(CameraRoll().Single()));
            // Cancel keeps the photo at 2/2, and ok deletes it, leaving one entry and one file of
            // each kind.
            Assert.Contains("textBlock: 2/2", Do("bar delete", "cancel"));
            Assert.Contains("Photo is deleted.", Do("bar delete", "ok"));
            Assert.Contains("photoListBoxVertical: 1 items", Do("back"));
            Assert.Single(Stored("*.photo"));
            Assert.Single(Stored("*.tn"));
        }

        [Fact]
        public void SelectAllDeselectAllAndOneCheckBox()
        {
            Import(Wide, Tall, Small);

            Assert.Equal(3, Regex.Matches(Do("bar select all"), @"chkSelected: \[x\]").Count);
            Assert.DoesNotContain("[x]", Do("bar deselect all"));
            // List position 2 is index 1 in PhotoFiles.
            Assert.Contains("2. chkSelected: [x]", Do("tap chkSelected 2"));
            Assert.True(App.ViewModel.PhotoFiles[1].IsSelected);
        }

        [Fact]
        public void TheSelectedPhotosAreExportedDecryptedUnderNewNames()
        {
            Import(Wide, Tall, Small);
            // With nothing ticked, export only prompts; ticking entries 1 and 3 then selects Small
            // and Wide.
            Assert.Contains("Please select the photos that you want to export.", Do("bar export"));
            Do("tap chkSelected 1");
            Do("tap chkSelected 3");

            var screen = Do("bar export");
            Assert.Contains("2 photos have been exported to Camera Roll", screen);
            // No txtCurrent line may remain once the export has ended.
            Assert.DoesNotContain("txtCurrent", screen);
            var exported = CameraRoll().Select(File.ReadAllBytes).ToList();
            Assert.Equal(2, exported.Count);
            Assert.Contains(exported, e => e.SequenceEqual(Small));
            Assert.Contains(exported, e => e.SequenceEqual(Wide));
        }

        [Fact]
        public void TheSelectedPhotosAreDeleted()
        {
            Import(Wide, Tall, Small);
            Assert.Contains("Please select the photos that you want to delete.", Do("bar delete"));
            Do("bar select all");
            // Unticking entry 2 after select all leaves Small and Wide to delete, so Tall
            // (113x151) is all that stays.
            Do("tap chkSelected 2");

            var screen = Do("bar delete");
            Assert.Contains("2 photos have been deleted", screen);
            Assert.Contains("photoListBoxVertical: 1 items\n  1. imgPhoto: 113x151", screen);
            Assert.Single(Stored("*.photo"));
            Assert.Single(Stored("*.tn"));
            Assert.Contains("btnList: [1]", Do("back"));
        }

        private void SelectTenLargePhotos()
        {
            // Seed 1 makes the 2592x1944 noise the same on every run, and noise at quality 95
            // gives large files, so ten of them take long enough to stop part-way.
            var big = new SKBitmap(2592, 1944);
            new Random(1).NextBytes(big.GetPixelSpan());
            Import(Enumerable.Repeat(big.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray(), 10).ToArray());
            Do("bar select all");
        }

        [Fact]
        public void CancelStopsTheExportBeforeTheNextPhoto()
        {
            SelectTenLargePhotos();
            Do("bar export &");
            // The test waits up to 60 seconds for two exports before cancelling, so between 2 and
            // 9 of the 10 must have gone, and the message must match the files.
            SpinWait.SpinUntil(() => CameraRoll().Length >= 2, 60000);

            var screen = Do("tap btnCancel");
            var exported = int.Parse(Regex.Match(screen, @"(\d+) photos have been exported to Camera Roll").Groups[1].Value);

            Assert.InRange(exported, 2, 9);
            Assert.Equal(exported, CameraRoll().Length);
            Assert.DoesNotContain("txtCurrent", screen);
        }

        [Fact]
        public void CancelStopsTheDeletionBeforeTheNextPhotoAndSaysHowManyWent()
        {
            SelectTenLargePhotos();
            // The cancel follows the backgrounded delete at once, so anywhere from 0 to 9 may go,
            // and storage and the list must agree on the rest.
            var printed = Do("bar delete &") + Do("tap btnCancel");
            var deleted = int.Parse(Regex.Match(printed, @"(\d+) photos have been deleted").Groups[1].Value);

            Assert.InRange(deleted, 0, 9);
            Assert.Equal(10 - deleted, Stored("*.photo").Length);
            Assert.Equal(10 - deleted, App.ViewModel.PhotoFiles.Count);
        }

        [Fact]
        public void AnImportedPictureIsStoredEncryptedAsItWasAndListedFirst()
        {
            var screen = Import(Wide, Tall);

            Assert.Contains("The picture has been imported successfully.", screen);
            Assert.Contains("1. imgPhoto: 113x151", screen);
            // The stored file, once decrypted, must be Tall unchanged, and the newest thumbnail
            // must read as a picture.
            Assert.Equal(Tall, Helper.ReadBytesFromIsf(App.ViewModel.PhotoFiles[0].BigFile, true));
            Assert.NotNull(Helper.ReadPicture(App.ViewModel.PhotoFiles[0].SmallFile));
            // An import answered with an empty file name adds nothing, so the list still has 2
            // items.
            Assert.Contains("2 items", Do("bar import", ""));
        }

        [Fact]
        public void BuyShowsTheStorePageAndTheAppStaysATrial()
        {
            Import();

            Assert.Contains("-- store", Do("bar buy"));
            // Opening the store from the buy button leaves the app a trial.
            Assert.True(PhotoViewModel.IsTrial());
        }

        [Fact]
        public void ThePhotoViewersExtrasImportThePictureAndOkOpensTheGallery()
        {
            var pictures = Path.Combine(Home, "Phone", "Pictures");
            Directory.CreateDirectory(pictures);
            File.WriteAllBytes(Path.Combine(pictures, "holiday.jpg"), Wide);

            // Booting with a token opens the import page; ok to the imported message then leads to
            // the gallery.
            var screen = Boot("/CameraPage.xaml?token=holiday.jpg", "ok");
            Assert.Contains("== ImportPage (Portrait)\nimportImage: 800x600\n-- message Picture has been imported", screen);
            Assert.Contains("== ViewPage (Portrait)\nphotoListBoxVertical: 1 items", screen);
            Assert.Equal(Wide, Helper.ReadBytesFromIsf(App.ViewModel.PhotoFiles[0].BigFile, true));

            // Answering cancel closes the app, but the picture is stored again, which makes two
            // photos.
            Boot("/CameraPage.xaml?token=holiday.jpg", "cancel");
            Assert.True(Phone.Closed);
            Assert.Equal(2, Stored("*.photo").Length);
        }

        [Fact]
        public void BackInTheGalleryLandsOnTheCamera()
        {
            Import();

            // Back from the gallery returns to the camera page.
            Assert.Contains("== CameraPage", Do("back"));
        }
    }
}
