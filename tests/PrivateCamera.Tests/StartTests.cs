/*
 * Boots with no stored data and checks that the first screen is the camera, with a 640x480
 * viewfinder, autofocus, and a gallery count of zero.
 */
using Xunit;

namespace PrivateCamera.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void TheAppStartsOnTheCameraPageWithItsViewfinderFedByTheCamera()
        {
            var screen = Boot();

            Assert.Contains("== CameraPage", screen);
            Assert.Contains("viewfinderCanvas: [viewfinder 640x480]", screen);
            Assert.Contains("btnFocus: [AF]", screen);
            Assert.Contains("btnList: [0]", screen);
        }
    }
}
