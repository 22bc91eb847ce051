// Stand-in for the phone's camera and devices (Microsoft.Devices, Microsoft.Phone.Info): a primary
// camera whose shots are the JPEG that the phone's `scene FILE` command names, else a plain grey
// frame at the current resolution; the shutter button; a vibrator that does nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Devices
{
    public enum CameraType { Primary, FrontFacing }

    public enum FlashMode { On = 1, Off = 2, Auto = 3, RedEyeReduction = 4 }

    public enum DeviceType { Device, Emulator }

    public static class Environment
    {
        /// <summary>
        /// This stub always reports Device, even where the real class would report Emulator.
        /// </summary>
        public static DeviceType DeviceType { get { return DeviceType.Device; } }
    }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public bool Succeeded { get; internal set; }
    }

    public sealed class ContentReadyEventArgs : EventArgs
    {
        public Stream ImageStream { get; internal set; }
    }

    public class PhotoCamera : IDisposable
    {
        /// <summary>The JPEG file that the camera sees, set by the phone's scene command.</summary>
        internal static string Scene;

        private static readonly Size[] resolutions = { new Size(640, 480), new Size(1280, 960), new Size(2592, 1944) };

        public PhotoCamera(CameraType type)
        {
            CameraType = type;
            Resolution = resolutions[0];
            FlashMode = FlashMode.Off;
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;
        public event EventHandler<CameraOperationCompletedEventArgs> CaptureCompleted;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;
        public event EventHandler<ContentReadyEventArgs> CaptureThumbnailAvailable;
        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;

        public CameraType CameraType { get; private set; }
        public FlashMode FlashMode { get; set; }
        public Size Resolution { get; set; }
        public IEnumerable<Size> AvailableResolutions { get { return resolutions; } }
        public bool IsFocusSupported { get { return true; } }

        public static bool IsCameraTypeSupported(CameraType type)
        {
            return type == CameraType.Primary;
        }

        public bool IsFlashModeSupported(FlashMode mode)
        {
            return mode != FlashMode.RedEyeReduction;
        }

        /// <summary>Raised off the UI thread once the viewfinder brush has the camera.</summary>
        internal void Start()
        {
            Dispatcher.Current.Start(() => Initialized(this, new CameraOperationCompletedEventArgs { Succeeded = true }));
        }

        public void Focus()
        {
            Dispatcher.Current.Start(() =>
            {
                if (AutoFocusCompleted != null) AutoFocusCompleted(this, new CameraOperationCompletedEventArgs { Succeeded = true });
            });
        }

        /// <summary>
        /// In this stub CancelFocus does nothing, so a Focus already queued still raises
        /// AutoFocusCompleted, unlike the phone, where it cancels the focus under way.
        /// </summary>
        public void CancelFocus() { }

        public void CaptureImage()
        {
            Dispatcher.Current.Start(() =>
            {
                var image = new MemoryStream();
                if (Scene != null)
                {
                    image.Write(File.ReadAllBytes(Scene));
                }
                else
                {
                    int width = (int)Resolution.Width, height = (int)Resolution.Height;
                    PhoneStandIn.Pictures.Encode(Enumerable.Repeat(unchecked((int)0xFF808080), width * height).ToArray(), width, height, image, width, height, 90);
                }
                image.Position = 0;
                if (CaptureImageAvailable != null) CaptureImageAvailable(this, new ContentReadyEventArgs { ImageStream = image });
                if (CaptureCompleted != null) CaptureCompleted(this, new CameraOperationCompletedEventArgs { Succeeded = true });
            });
        }

        public void Dispose() { }
    }

    /// <summary>The phone's camera button; the phone's shutter command raises its events.</summary>
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        /// <summary>A new start of the app has no handlers left from an earlier one.</summary>
        internal static void Reset()
        {
            ShutterKeyHalfPressed = ShutterKeyPressed = ShutterKeyReleased = null;
        }

        internal static void Press(string how)
        {
            var handler = how == "half" ? ShutterKeyHalfPressed : how == "full" ? ShutterKeyPressed : ShutterKeyReleased;
            if (handler != null) handler(null, EventArgs.Empty);
        }
    }

    public sealed class VibrateController
    {
        public static VibrateController Default { get { return new VibrateController(); } }

        public void Start(TimeSpan duration) { }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>
        /// This stub reports the whole process's working set, unlike the phone, which reports this
        /// app's own memory use.
        /// </summary>
        public static long ApplicationCurrentMemoryUsage { get { return System.Environment.WorkingSet; } }
    }
}
