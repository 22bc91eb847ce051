using System;
using System.IO;
using System.Linq;
using System.Threading;
using SkiaSharp;
using Xunit;

namespace PrivateCamera.Tests
{
    /// <summary>The camera page's jobs, driven as the phone drives them.</summary>
    public class CameraTests : PhoneTest
    {
        [Fact]
        public void AShotIsTurnedUprightSavedEncryptedAndListedFirst()
        {
            Boot();
            // The scene command makes a 640x480 gray picture the camera's input, so the shot's
            // size can be traced from it.
            Do("scene " + SceneFile(Jpeg(640, 480, (x, y) => SKColors.Gray, 6)));
            var screen = Do("tap viewfinderCanvas");

            Assert.Contains("btnList: [1]", screen);
            Assert.Contains("btnRecycle:", screen);
            var shot = App.ViewModel.PhotoFiles[0];
            // The 640x480 landscape input comes out upright as 480x640, and the thumbnail keeps
            // that 3:4 shape: 151 × 0.75 ≈ 113.
            Assert.Equal(new[] { 480, 640 }, Size(Decrypted(shot.BigFile)));
            Assert.Equal(new[] { 113, 151 }, Size(Decrypted(shot.SmallFile)));

            // A half press followed by a release takes no shot, while a half press followed by a
            // full press takes one, so the count goes from 1 to 2.
            Do("shutter half");
            Assert.Contains("btnList: [1]", Do("shutter release"));
            Do("shutter half");
            Assert.Contains("btnList: [2]", Do("shutter full"));

            // A second shot before the first is saved: each is stored and listed once.
            Do("tap btnFocus");
            Do("tap viewfinderCanvas &");
            Do("tap viewfinderCanvas");
            Assert.Equal(4, App.ViewModel.PhotoFiles.Select(p => p.BigFile).Distinct().Count());
            Assert.Equal(4, Stored("*.photo").Length);

            // A shot that cannot be stored says so and is not listed.
            var store = Directory.GetDirectories(Home, "AppFiles", SearchOption.AllDirectories).Single();
            // The store folder is moved aside and an empty file takes its name, so the save must
            // fail; the folder is restored before the asserts so a failing assert leaves no broken
            // store.
            Directory.Move(store, store + ".away");
            File.WriteAllText(store, "");
            screen = Do("tap viewfinderCanvas");
            File.Delete(store);
            Directory.Move(store + ".away", store);
            Assert.Contains("-- message", screen);
            Assert.Contains("btnList: [4]", screen);
        }

        [Fact]
        public void TheFlashCyclesOffOnAutoOff()
        {
            Boot();

            // Starting from off, three taps step through on, auto and back to off.
            Assert.Contains("btnFlash: [/icons/flash.png]", Do("tap btnFlash"));
            Assert.Contains("btnFlash: [/icons/auto_flash.png]", Do("tap btnFlash"));
            Assert.Contains("btnFlash: [/icons/no_flash.png]", Do("tap btnFlash"));
        }

        [Fact]
        public void ManualFocusCapturesAtOnce()
        {
            Boot();

            Assert.Contains("btnFocus: [MF]", Do("tap btnFocus"));
            // With MF a tap captures at once, and a zoom tap afterwards takes no shot, so the
            // count stays at 1.
            Assert.Contains("btnList: [1]", Do("tap viewfinderCanvas"));
            Assert.Contains("btnList: [1]", Do("tap btnZoomIn"));
            Assert.Contains("btnFocus: [AF]", Do("tap btnFocus"));
        }

        [Fact]
        public void TheResolutionStepsWrapsResetsTheZoomAndSizesTheNextShot()
        {
            Boot();
            // Zooming to 2 first makes the reset to 1 on a resolution change visible.
            Do("tap btnZoomIn");
            Assert.Contains("btnRes: [1280x960]", Do("tap btnRes"));
            Assert.Equal(1, App.ViewModel.ZoomValue);

            Do("tap viewfinderCanvas");
            Assert.Equal(new[] { 1280, 960 }, Size(Decrypted(App.ViewModel.PhotoFiles[0].BigFile)));
            // The steps run 640x480, 1280x960, 2592x1944 and then wrap to 640x480.
            Assert.Contains("btnRes: [2592x1944]", Do("tap btnRes"));
            Assert.Contains("btnRes: [640x480]", Do("tap btnRes"));
        }

        [Fact]
        public void ZoomStaysBetweenOneAndFourAndAShotAtTwoKeepsTheCentreHalf()
        {
            Boot();
            Assert.Contains("viewfinderCanvas: [viewfinder 640x480 zoom 2]", Do("tap btnZoomIn"));
            // Four taps up in all from 1 must stop at 4, and four taps down from 4 must stop at 1.
            for (int i = 0; i < 3; i++) Do("tap btnZoomIn");
            Assert.Equal(4, App.ViewModel.ZoomValue);
            Assert.Contains("viewfinderCanvas: [viewfinder 640x480 zoom 4]", Do("turn landscape-right"));
            for (int i = 0; i < 4; i++) Do("tap btnZoomOut");
            Assert.Equal(1, App.ViewModel.ZoomValue);

            Do("tap btnZoomIn");
            // The red square spans x 160–480 and y 120–360, exactly the middle half each way, so a
            // shot at zoom 2 that is scaled back to 640x480 should be red right out to its
            // corners.
            Do("scene " + SceneFile(Jpeg(640, 480, (x, y) => x >= 160 && x < 480 && y >= 120 && y < 360 ? SKColors.Red : SKColors.Blue)));
            Do("tap viewfinderCanvas");
            var photo = Decrypted(App.ViewModel.PhotoFiles[0].BigFile);

            Assert.Equal(new[] { 640, 480 }, Size(photo));
            // Pixels 8 in from opposite corners are sampled, and the loose thresholds allow for
            // JPEG's lossy colours.
            foreach (var corner in new[] { photo.GetPixel(8, 8), photo.GetPixel(631, 471) })
                Assert.True(corner.Red > 200 && corner.Blue < 60, corner.ToString());
        }

        [Fact]
        public void RecycleHidesThePreviewAndDiscardsTheShot()
        {
            Boot();
            Do("tap viewfinderCanvas");
            var screen = Do("tap btnRecycle");

            Assert.DoesNotContain("btnRecycle", screen);
            Assert.Contains("btnList: [0]", screen);
            Assert.Empty(App.ViewModel.PhotoFiles);
            Assert.Empty(Stored("*.photo"));
            Assert.Empty(Stored("*.tn"));

            // Recycled while it is still being saved.
            Do("tap viewfinderCanvas &");
            Thread.Sleep(1000);
            Assert.Contains("btnList: [0]", Do("tap btnRecycle"));
            Assert.Empty(Stored("*.photo"));
        }

        [Fact]
        public void TurningToLandscapeRightTurnsTheScreenHalfway()
        {
            Boot();

            // Landscape-right turns the screen by 180, and landscape-left leaves it unrotated.
            Assert.Contains("viewfinderCanvas: [viewfinder 640x480] scale 1,1 offset 0,0 rotation 180", Do("turn landscape-right"));
            Assert.DoesNotContain("rotation", Do("turn landscape-left"));
        }

        [Fact]
        public void LeavingTheCameraPageUpdatesTheStartTile()
        {
            Boot();
            Do("tap viewfinderCanvas");
            Do("tap viewfinderCanvas");

            Assert.Contains("-- tile: Private Camera, count 0, background isostore:/Shared/ShellContent/AAA.jpg", Do("tap btnList"));
            var tile = SKBitmap.Decode(Helper.ReadBytesFromIsf("Shared/ShellContent/AAA.jpg", false));
            // A pixel counts as white when both its red and blue exceed 200.
            Func<int, int, bool> white = (x, y) => tile.GetPixel(x, y).Red > 200 && tile.GetPixel(x, y).Blue > 200;
            // Index i maps to x = 113 + i % 60 and y = i / 60, so i = 61 gives (114, 1); some
            // pixel in this 60x60 square must be white.
            Assert.Contains(Enumerable.Range(0, 60 * 60), i => white(113 + i % 60, i / 60));
            // This maps i to x = i % 173 and y = 87 + i / 173, so no pixel in the 173x86 block
            // from row 87 down may be white.
            Assert.DoesNotContain(Enumerable.Range(0, 173 * 86), i => white(i % 173, 87 + i / 173));
        }

        [Fact]
        public void InTrialAnEleventhShotIsSavedButNotListedAndTheStoreIsOffered()
        {
            Boot();
            // Manual focus makes each of the ten taps capture at once.
            Do("tap btnFocus");
            for (int i = 0; i < 10; i++) Do("tap viewfinderCanvas");

            // The eleventh shot raises the trial message, and answering ok opens the store while
            // the list stays at 10.
            var screen = Do("tap viewfinderCanvas", "ok");
            Assert.Contains("-- message Trial version", screen);
            Assert.Contains("-- store", screen);
            Assert.Contains("btnList: [10]", screen);
            Assert.DoesNotContain("-- store", Do("tap viewfinderCanvas", "cancel"));
            // Both extra shots are still stored even though only ten are listed: 10 + 2 = 12.
            Assert.Equal(12, Stored("*.photo").Length);
        }

        [Fact]
        public void ThePhotosStayAfterARestartNewestFirst()
        {
            Boot();
            Do("tap viewfinderCanvas");
            Do("tap viewfinderCanvas");
            var newest = App.ViewModel.PhotoFiles[0].BigFile;
            // After a restart, the same two photos must load from storage with the newest still
            // first.
            Restart();
            Assert.Contains("photoListBoxVertical: 2 items", Do("tap btnList"));
            Assert.Equal(newest, App.ViewModel.PhotoFiles[0].BigFile);
        }

        private static int[] Size(SKBitmap bitmap)
        {
            return new[] { bitmap.Width, bitmap.Height };
        }
    }
}
