/*
 * Runs the camera screen. It opens the primary camera, or else the front-facing one, and shows its
 * preview through a brush whose transform carries the zoom and the orientation flip; the user can
 * change flash, focus mode, resolution and zoom. A shot starts in TakePicture from a tap or the
 * shutter key. In AF mode the capture waits for focus to finish, and the isTaking flag links
 * TakePicture to cam_AutoFocusCompleted. Process decodes the JPEG, crops it to the zoom, rotates
 * it by the angle read from the stream and shows it, then saves a thumbnail and a full file in the
 * background and lists the shot on the dispatcher. lastShot and recycled let the recycle button
 * discard a shot whether or not its save has finished, and leaving the page disposes the camera
 * and redraws the start tile with the photo count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using System.Windows.Resources;
using Microsoft.Phone.Reactive;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;

namespace PrivateCamera
{
    public partial class CameraPage : PhoneApplicationPage
    {
        /// <summary>
        /// Created in InitCamera only when a camera type is supported, so it stays null on devices
        /// without one; the handlers that use it check for null, but the flash and resolution taps
        /// do not.
        /// </summary>
        private PhotoCamera cam;

        /// <summary>
        /// Position in cam.AvailableResolutions used by the resolution button. It starts at 0 and
        /// is advanced modulo the list length.
        /// </summary>
        private int currentResIndex;

        /// <summary>
        /// Set by TakePicture when a capture should follow the next completed autofocus.
        /// cam_AutoFocusCompleted clears it, so a focus started by a zoom tap or half-press alone
        /// does not capture.
        /// </summary>
        private bool isTaking;

        /// <summary>
        /// Centre 0.5/0.5 is relative to the brush, so ScaleX/ScaleY set in SetViewFinder zoom the
        /// preview about its middle rather than its top-left corner.
        /// </summary>
        private CompositeTransform viewfinderTransform = new CompositeTransform() { CenterX = 0.5, CenterY = 0.5 };

        /// <summary>
        /// The shot most recently shown in the review overlay; btnRecycle_Tap discards it and then
        /// sets it to null.
        /// </summary>
        private PhotoListItemViewModel lastShot;

        /// <summary>
        /// A shot discarded through the recycle button. The save callback in Process compares its
        /// own shot with this one to decide whether to list it or delete it.
        /// </summary>
        private PhotoListItemViewModel recycled;

        private Microsoft.Xna.Framework.Media.MediaLibrary library = new Microsoft.Xna.Framework.Media.MediaLibrary();

        public CameraPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Clears the view model's login flag each time this page is shown.
            App.ViewModel.IsLogined = false;

            // To remove all items in the BackStack
            while (NavigationService.RemoveBackEntry() != null)
            {
            }

            // The binding context and tilt effect are set only when a camera exists; otherwise
            // InitCamera has already disabled the camera buttons.
            if (InitCamera())
            {
                this.SetValue(TiltEffect.IsTiltEnabledProperty, true);
                this.DataContext = App.ViewModel;
            }

            App.GetMemoryUsage("OnNavigatedTo");
        }

        private bool InitCamera()
        {
            // One can use this property to check whether the PhotoCamera API is supported.
            if (PhotoCamera.IsCameraTypeSupported(CameraType.Primary)
                || PhotoCamera.IsCameraTypeSupported(CameraType.FrontFacing))
            {

                // Use the primary camera, else the front-facing one.
                cam = new PhotoCamera(PhotoCamera.IsCameraTypeSupported(CameraType.Primary) ? CameraType.Primary : CameraType.FrontFacing);

                // Register callbacks
                cam.Initialized += cam_Initialized;
                // These camera events arrive off the UI thread; the handlers that touch the UI or
                // view model marshal through the Dispatcher.
                cam.CaptureCompleted += cam_CaptureCompleted;
                cam.CaptureImageAvailable += cam_CaptureImageAvailable;
                cam.CaptureThumbnailAvailable += cam_CaptureThumbnailAvailable;
                cam.AutoFocusCompleted += cam_AutoFocusCompleted;

                //for using the hardware shutter button
                CameraButtons.ShutterKeyHalfPressed += OnButtonHalfPress;
                // CameraButtons events are static, so they stay attached past this page until
                // OnNavigatingFrom removes them.
                CameraButtons.ShutterKeyPressed += OnButtonFullPress;
                CameraButtons.ShutterKeyReleased += OnButtonRelease;

                App.GetMemoryUsage("before viewfinderBrush");

                // Feeding the camera into the brush starts the live preview; the shared transform
                // is attached right after so zoom and orientation changes act on it.
                viewfinderBrush.SetSource(cam);
                viewfinderBrush.RelativeTransform = viewfinderTransform;

                App.GetMemoryUsage("after viewfinderBrush");


                return true;
            }
            else
            {
                // With no camera, the controls that would dereference cam are disabled so their
                // taps cannot run.
                MessageBox.Show("Camera could not be initialized");

                btnFlash.IsEnabled = false;
                btnFocus.IsEnabled = false;
                btnRes.IsEnabled = false;
                btnZoomIn.IsEnabled = false;
                btnZoomOut.IsEnabled = false;

                return false;
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // The start tile shows the number of photos once the camera page is left.
            SetLiveTile();

            // Handlers are removed only when a camera was created, since InitCamera attached them
            // only in that case.
            if (cam != null)
            {
                // Dispose camera to minimize power consumption and to expedite shutdown.
                cam.Dispose();

                // Remove event handlers for Silverlight events.
                cam.Initialized -= cam_Initialized;
                cam.CaptureCompleted -= cam_CaptureCompleted;
                cam.CaptureImageAvailable -= cam_CaptureImageAvailable;
                cam.CaptureThumbnailAvailable -= cam_CaptureThumbnailAvailable;
                cam.AutoFocusCompleted -= cam_AutoFocusCompleted;

                //To release the CameraButtons object
                CameraButtons.ShutterKeyHalfPressed -= OnButtonHalfPress;
                CameraButtons.ShutterKeyPressed -= OnButtonFullPress;
                CameraButtons.ShutterKeyReleased -= OnButtonRelease;
            }
        }

        #region Camera event methods

        /// <summary>
        /// Copies the camera's initial state into the view model once it is ready. A failed
        /// initialization leaves the view model untouched.
        /// </summary>
        void cam_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            if (e.Succeeded)
            {
                // Runs on the UI thread because the view model properties are bound and
                // SetViewFinder resizes controls.
                this.Dispatcher.BeginInvoke(delegate()
                {
                    // Maps the camera's current flash mode to its toolbar icon; the same icon
                    // paths are used by btnFlash_Tap when the mode changes.
                    if (cam.FlashMode == FlashMode.Auto)
                    {
                        App.ViewModel.FlushIcon = "/icons/auto_flash.png";
                    }
                    else if (cam.FlashMode == FlashMode.On)
                    {
                        App.ViewModel.FlushIcon = "/icons/flash.png";
                    }
                    else if (cam.FlashMode == FlashMode.RedEyeReduction)
                    {
                        App.ViewModel.FlushIcon = "/icons/flash_redeye.png";
                    }
                    else if (cam.FlashMode == FlashMode.Off)
                    {
                        App.ViewModel.FlushIcon = "/icons/no_flash.png";
                    }

                    // AF is the default only when the camera can focus; TakePicture calls Focus
                    // only in AF mode.
                    if (cam.IsFocusSupported)
                    {
                        App.ViewModel.FocusMode = "AF";
                    }
                    else
                    {
                        App.ViewModel.FocusMode = "MF";
                    }

                    // The chosen resolution sets the viewfinder's aspect ratio in SetViewFinder
                    // and the saved file sizes in Process.
                    App.ViewModel.Resolution = cam.Resolution;

                    SetViewFinder();
                });
            }
        }

        /// <summary>
        /// Turns the page content upside down for LandscapeRight, by 180 degrees, or by -180 for
        /// the front camera, and back to 0 for any other orientation.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (cam != null)
            {
                int flip = 180;
                if (cam.CameraType == CameraType.FrontFacing)
                {
                    flip = -180;
                }

                if (e.Orientation == PageOrientation.LandscapeRight)
                {
                    // A new transform starts with scale 1; SetViewFinder below shows the zoom again.
                    viewfinderTransform = new CompositeTransform()
                    {
                        CenterX = 0.5,
                        CenterY = 0.5,
                        Rotation = 0
                    };

                    viewfinderBrush.RelativeTransform = viewfinderTransform;
                    // screenCompositeTransform rotates the page content, while the brush transform
                    // is only reset.
                    screenCompositeTransform.Rotation = flip;
                }
                else
                {
                    viewfinderTransform = new CompositeTransform()
                    {
                        CenterX = 0.5,
                        CenterY = 0.5,
                        Rotation = 0
                    };

                    viewfinderBrush.RelativeTransform = viewfinderTransform;
                    screenCompositeTransform.Rotation = 0;
                }
                // Reapplies size, clip and the zoom scale to the fresh transform.
                SetViewFinder();
            }

            base.OnOrientationChanged(e);
            App.GetMemoryUsage("OnOrientationChanged");

        }

        /// <summary>
        /// Finishes a shot that TakePicture started in AF mode: the capture happens only after
        /// focus completes, whatever focus result is reported.
        /// </summary>
        void cam_AutoFocusCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            if (isTaking)
            {
                cam.CaptureImage();
                isTaking = false;

                // isTaking is cleared right after the capture call, so a second autofocus does not
                // take a second picture.
                Profiler.Start("");
            }
        }

        /// <summary>
        /// A half-press starts autofocus without setting isTaking, so no picture is taken until the
        /// full press.
        /// </summary>
        private void OnButtonHalfPress(object sender, EventArgs e)
        {
            if (cam != null)
            {
                try
                {
                    // Any exception from Focus is discarded, so a half-press while the camera is
                    // busy does nothing.
                    cam.Focus();
                }
                catch (System.Exception ex)
                {
                    ;
                }
            }
        }

        private void OnButtonFullPress(object sender, EventArgs e)
        {
            // The hardware full press follows the same path as tapping the viewfinder.
            TakePicture();
        }

        private void OnButtonRelease(object sender, EventArgs e)
        {
            if (cam != null)
            {
                // Releasing the key stops any focus still running.
                cam.CancelFocus();
            }
        }
        #endregion

        #region UI events

        /// <summary>
        /// Steps the flash through Off, On, RedEyeReduction, Auto and back to Off, skipping modes
        /// the camera does not support. For example, from On with no red-eye support it goes to
        /// Auto, or to Off if Auto is also unsupported. From Off or Auto, an unsupported next mode
        /// leaves the mode unchanged.
        /// </summary>
        void btnFlash_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            // Each branch sets the camera mode and the icon together, so the icon always shows the
            // mode actually set.
            switch (cam.FlashMode)
            {
                case FlashMode.Off:
                    if (cam.IsFlashModeSupported(FlashMode.On))
                    {
                        cam.FlashMode = FlashMode.On;

                        App.ViewModel.FlushIcon = "/icons/flash.png";
                    }
                    break;
                case FlashMode.On:
                    {
                        if (cam.IsFlashModeSupported(FlashMode.RedEyeReduction))
                        {
                            cam.FlashMode = FlashMode.RedEyeReduction;
                            App.ViewModel.FlushIcon = "/icons/flash_redeye.png";
                        }
                        else if (cam.IsFlashModeSupported(FlashMode.Auto))
                        {
                            cam.FlashMode = FlashMode.Auto;
                            App.ViewModel.FlushIcon = "/icons/auto_flash.png";
                        }
                        else
                        {
                            cam.FlashMode = FlashMode.Off;
                            App.ViewModel.FlushIcon = "/icons/no_flash.png";
                        }
                    }
                    break;
                case FlashMode.RedEyeReduction:
                    {
                        if (cam.IsFlashModeSupported(FlashMode.Auto))
                        {
                            cam.FlashMode = FlashMode.Auto;
                            App.ViewModel.FlushIcon = "/icons/auto_flash.png";
                        }
                        else
                        {
                            cam.FlashMode = FlashMode.Off;
                            App.ViewModel.FlushIcon = "/icons/no_flash.png";
                        }
                    }
                    break;
                case FlashMode.Auto:
                    {
                        if (cam.IsFlashModeSupported(FlashMode.Off))
                        {
                            cam.FlashMode = FlashMode.Off;
                            App.ViewModel.FlushIcon = "/icons/no_flash.png";
                        }
                    }
                    break;
            }
        }

        private void viewfinderCanvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TakePicture();
        }

        /// <summary>
        /// Only changes the view model string; the camera is not touched until TakePicture reads
        /// it.
        /// </summary>
        private void btnFocus_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            App.GetMemoryUsage("btnFocus_Tap");
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            if (App.ViewModel.FocusMode == "AF")
            {
                App.ViewModel.FocusMode = "MF";
            }
            else
            {
                App.ViewModel.FocusMode = "AF";
            }
        }

        /// <summary>
        /// Advances to the next entry of AvailableResolutions, wrapping round. With three entries
        /// and currentResIndex 2, (2 + 1) % 3 selects entry 0.
        /// </summary>
        private void btnRes_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            IEnumerable<Size> resolutions = cam.AvailableResolutions;
            int resolutionsCount = resolutions.Count();

            Size newRes = resolutions.ElementAt((currentResIndex + 1) % resolutionsCount);
            cam.Resolution = newRes;
            currentResIndex = (currentResIndex + 1) % resolutionsCount;

            App.ViewModel.Resolution = cam.Resolution;
            // Zoom goes back to 1 whenever the resolution changes, and SetViewFinder resizes the
            // preview to the new aspect ratio.
            App.ViewModel.ZoomValue = 1.0;
            SetViewFinder();
        }

        /// <summary>
        /// Zoom moves in whole steps between 1 and 4. The Math.Max clamp keeps a value just above 1
        /// from ending below 1.
        /// </summary>
        private void btnZoomOut_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {

            if (App.ViewModel.ZoomValue > 1)
            {
                App.ViewModel.ZoomValue -= 1.0;
                App.ViewModel.ZoomValue = Math.Max(1.0, App.ViewModel.ZoomValue);
                // Refocuses after the preview is rescaled. If a shot started by TakePicture is
                // still pending (isTaking), the completed focus also captures it.
                SetViewFinder();

                VibrateController.Default.Start(TimeSpan.FromSeconds(.1));
                try
                {
                    cam.Focus();
                }
                catch
                { ;}
            }
        }

        private void btnZoomIn_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (App.ViewModel.ZoomValue < 4)
            {
                App.ViewModel.ZoomValue += 1.0;
                // Clamps to 4 so a non-whole value just under 4 does not go past the maximum.
                App.ViewModel.ZoomValue = Math.Min(4.0, App.ViewModel.ZoomValue);
                SetViewFinder();

                VibrateController.Default.Start(TimeSpan.FromSeconds(.1));
                try
                {
                    cam.Focus();
                }
                catch
                { ;}
            }
        }

        #endregion

        /// <summary>
        /// Fits the preview into an 800 by 480 landscape area. A ratio wider than 5:3 fills the
        /// width: 16:9 (about 1.78) gives 800 by 450. Anything narrower fills the height: 4:3 gives
        /// 640 by 480.
        /// </summary>
        private void SetViewFinder()
        {
            // Without a camera, the size already stored in the view model is used as it is.
            if (cam != null)
            {
                double aspectRatio;

                // Resolution is a Size of doubles, so this is a real division and not an integer
                // one.
                aspectRatio = cam.Resolution.Width / cam.Resolution.Height;

                if (aspectRatio > 5.0 / 3.0)
                {
                    App.ViewModel.ViewFinderSize = new Size(800, (800.0 / aspectRatio));
                }
                else
                {
                    App.ViewModel.ViewFinderSize = new Size(aspectRatio * 480.0, 480.0);
                }
            }

            viewfinderCanvas.Width = App.ViewModel.ViewFinderSize.Width;
            viewfinderCanvas.Height = App.ViewModel.ViewFinderSize.Height;

            // The zoom is only a scale on the brush; the full frame is still captured, and Process
            // crops it by the same factor.
            viewfinderTransform.ScaleX = App.ViewModel.ZoomValue;
            viewfinderTransform.ScaleY = App.ViewModel.ZoomValue;

            // Clipping to the viewfinder size hides the parts of the scaled-up preview that would
            // spill over the canvas edges.
            viewfinderCanvas.Clip = new RectangleGeometry()
            {
                Rect = new Rect(new Point(0.0, 0.0), App.ViewModel.ViewFinderSize)
            };

            App.GetMemoryUsage("SetViewFinder");
        }

        /// <summary>
        /// Starts one shot. The focus brackets animate until DisplayCapturedImage stops them.
        /// </summary>
        private void TakePicture()
        {
            focusBrackets.Visibility = Visibility.Visible;
            focusStoryboard.Begin();

            // Dropping the previous preview bitmap before the collection lets its memory be freed
            // before a new full-size JPEG is decoded.
            App.ViewModel.Image = null;

            System.GC.Collect();
            App.GetMemoryUsage("TakePicture");

            // Set before focusing so that cam_AutoFocusCompleted, not this method, makes the
            // capture.
            isTaking = true;
            if (cam != null)
            {
                try
                {
                    if (App.ViewModel.FocusMode == "AF")
                    {
                        try
                        {
                            cam.Focus();
                        }
                        catch (System.Exception ex)
                        {
                            // If focus cannot start, the picture is captured right away without
                            // focusing.
                            cam.CaptureImage();
                        }
                    }
                    else
                    {
                        // No focus follows, so a later focus (zoom, half-press) must not capture.
                        isTaking = false;
                        cam.CaptureImage();
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure from the capture call is discarded, so the tap has no further
                    // effect beyond the started animation.
                    ;
                }
            }
        }

        private void btnList_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            // An empty password means no password has been set, so the gallery opens directly;
            // otherwise the login page comes first.
            if (App.ViewModel.Password == "")
            {
                this.NavigationService.Navigate(new System.Uri("/ViewPage.xaml", UriKind.Relative));
            }
            else
            {
                this.NavigationService.Navigate(new System.Uri("/LoginPage.xaml", UriKind.Relative));
            }
        }

        private void btnKey_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            // Sets up a first password when none exists, otherwise changes the existing one.
            if (App.ViewModel.Password == "")
            {
                this.NavigationService.Navigate(new System.Uri("/CreatePasswordPage.xaml", UriKind.Relative));
            }
            else
            {
                this.NavigationService.Navigate(new System.Uri("/ChangePasswordPage.xaml", UriKind.Relative));
            }
        }

        private void btnHelp_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));

            this.NavigationService.Navigate(new System.Uri("/HelpPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Shows the review overlay: it resets the overlay's translation to 0, stops the focus
        /// animation, sets the animation targets (daX to 800, daY to 0) and starts
        /// ViewBoxStoryboard.
        /// </summary>
        private void DisplayCapturedImage(WriteableBitmap photo)
        {
            compositeTransform.TranslateY = 0;
            compositeTransform.TranslateX = 0;
            grid.Visibility = Visibility.Visible;
            focusStoryboard.Stop();
            focusBrackets.Visibility = Visibility.Collapsed;

            daX.To = 800;
            daY.To = 0;
            ViewBoxStoryboard.Begin();
        }

        #region camera events
        void cam_CaptureCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            VibrateController.Default.Start(TimeSpan.FromSeconds(.1));
        }

        public void cam_CaptureThumbnailAvailable(object sender, ContentReadyEventArgs e)
        {
            ;
        }

        /// <summary>
        /// Passes the full JPEG to Process on the UI thread, since it builds WriteableBitmaps and
        /// sets bound view model properties. Zoom and resolution are read when the dispatcher runs.
        /// </summary>
        void cam_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {
            this.Dispatcher.BeginInvoke(delegate()
            {
                Process(e.ImageStream, App.ViewModel.ZoomValue, App.ViewModel.Resolution);
            });
        }

        /// <summary>
        /// Decodes, crops, rotates, shows and then saves one captured JPEG. The bitmap work runs on
        /// the UI thread; only the two file saves run in the background.
        /// </summary>
        private void Process(
            Stream imageStream,
            double zoomValue,
            Size resolution)
        {
            App.GetTimeUsage("start", true);
            // Reading the rotation angle moves the stream position, so it is reset to 0 before
            // decoding.
            double angle = ImageHelper.GetRotationAngle(imageStream);

            App.GetTimeUsage("angle");

            imageStream.Position = 0;

            // Load Image as WriteableBitmap using PictureDecoder.
            WriteableBitmap photoTaken = PictureDecoder.DecodeJpeg(imageStream);
            // The stream is closed once decoded; only the bitmap is used after this.
            imageStream.Close();
            App.GetTimeUsage("DecodeJpeg");

            if (zoomValue > 1)
            {
                // Replaces the full frame with its zoomed-in part, matching what the scaled
                // preview showed at that zoom.
                WriteableBitmap croppedBitmap = ImageHelper.GetZoomWriteableBitmap(photoTaken, zoomValue);

                ImageHelper.Blit(photoTaken, croppedBitmap);

                photoTaken = croppedBitmap;
                App.GetTimeUsage("Blit");

                // A forced collection after each large bitmap is replaced keeps the earlier bitmap
                // from staying in memory alongside the new one.
                System.GC.Collect();
                App.GetMemoryUsage("after blit");

                App.GetTimeUsage("after gc");
            }

            //show the original picture
            App.ViewModel.Image = photoTaken;

            // An angle of 0 keeps the bitmap as decoded; any positive angle allocates a new bitmap
            // sized for the rotation and draws into it.
            if (angle > 0)
            {
                //rotate image further if angle > 0

                WriteableBitmap rotatedBitmap = ImageHelper.GetEmptyWriteableBitmapAfterRotation(photoTaken, angle);
                ImageHelper.Rotate(photoTaken, rotatedBitmap, angle);

                photoTaken = rotatedBitmap;

                System.GC.Collect();
                App.GetMemoryUsage("after Rotate");

                App.GetTimeUsage("after Rotate");
            }

            DisplayCapturedImage(photoTaken);
            App.GetMemoryUsage("DisplayCapturedImage");
            App.GetTimeUsage("Display");

            // The timestamp to a ten-thousandth of a second names both files, so shots taken in
            // separate moments get distinct names.
            var fileName = string.Format("{0:yyyyMMddHHmmssffff}", DateTime.Now);

            // The save below keeps its own shot, since a next shot or a recycle changes lastShot.
            var shot = lastShot = new PhotoListItemViewModel
            {
                BigFile = fileName + ".photo",
                SmallFile = fileName + ".tn"
            };

            // Observable.Start runs the saves on a background scheduler and emits once when they
            // finish or reports an exception.
            var task = Observable.Start(
                () => 
                {
                    Size size;

                    if (photoTaken.PixelWidth > photoTaken.PixelHeight)
                    {
                        // The thumbnail's longer side is 151 pixels. For 3264 by 2448 landscape
                        // this gives 151 by about 113; portrait swaps the two sides.
                        size = new Size(151, 151 * resolution.Height / resolution.Width);
                    }
                    else
                    {
                        size = new Size(151 * resolution.Height / resolution.Width, 151);
                    }

                    Helper.SaveWriteableBitmap(photoTaken, shot.SmallFile, size);
                    App.GetTimeUsage("saved SmallFile", false);
                    GC.Collect();
                    App.GetMemoryUsage("saved SmallFile");

                    if (photoTaken.PixelWidth > photoTaken.PixelHeight)
                    {
                        // The camera resolution is given landscape, so a portrait bitmap is saved
                        // with width and height swapped.
                        size = resolution;
                    }
                    else
                    {
                        size = new Size(resolution.Height, resolution.Width);
                    }

                    Helper.SaveWriteableBitmap(photoTaken, shot.BigFile, size);
                    App.GetTimeUsage("saved BigFile", false);
                    App.GetMemoryUsage("saved BigFile");
                });

            // InsertPhoto changes the view model bound to the UI, so it runs back on the
            // dispatcher. A shot that could not be stored is not listed, and the phone says why.
            task.ObserveOnDispatcher().Subscribe(
                (_) =>
                {
                    // A shot recycled before its save ended is deleted now that its files exist.
                    if (shot == recycled)
                    {
                        Helper.DeletePicture(shot.BigFile);
                        return;
                    }
                    App.ViewModel.InsertPhoto(shot);
                    App.GetTimeUsage("InsertPhoto", false);

                    GC.Collect();
                    App.GetMemoryUsage("all done");
                },
                ex => MessageBox.Show(ex.Message)
                );

        }
        #endregion


        /// <summary>
        /// Discards the shot in the review overlay: it slides the overlay out, hides it, deletes
        /// the shot's file and removes it from the gallery list. When lastShot is null, the
        /// exception is caught and only the overlay is hidden.
        /// </summary>
        void btnRecycle_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            compositeTransform.TranslateX = -800;
            grid.Visibility = Visibility.Collapsed;

            try
            {
                Helper.DeletePicture(lastShot.BigFile);
                // The shot is already listed, so it leaves the gallery with its files.
                App.ViewModel.PhotoFiles.Remove(lastShot);
                // PhotoCount is kept equal to the list size after the removal.
                App.ViewModel.PhotoCount = App.ViewModel.PhotoFiles.Count;
                // Marking the shot as recycled lets a save still in progress delete its files when
                // it completes.
                recycled = lastShot;
                lastShot = null;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Redraws the app's start tile with the photo count drawn into its picture. Any failure,
        /// such as no active tile, is caught and the tile stays as it was.
        /// </summary>
        private void SetLiveTile()
        {
            try
            {
                // The first entry of ActiveTiles is the application's own tile.
                ShellTile tile = ShellTile.ActiveTiles.First();
                if (tile != null)
                {
                    StandardTileData tileData = new StandardTileData();

                    var background = Application.GetResourceStream(new Uri("173.png", UriKind.Relative));
                    BitmapImage bgImage = new BitmapImage();
                    bgImage.SetSource(background.Stream);
                    // None turns off delayed creation so the image is decoded before it is
                    // rendered into the bitmap below.
                    bgImage.CreateOptions = BitmapCreateOptions.None;

                    TextBlock tb = new TextBlock() { Width = 173, Height = 173, TextAlignment = TextAlignment.Right, FontSize = 24.0, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Colors.White) };
                    tb.Text = App.ViewModel.PhotoFiles.Count.ToString();

                    var buff = new WriteableBitmap(173, 173);
                    Color c = (Color)Application.Current.Resources["PhoneAccentColor"];
                    // The accent colour fills the bitmap first, so it shows through any
                    // transparent parts of the background image.
                    Clear(buff, c);

                    Image img = new Image();
                    img.Source = bgImage;
                    var bmp = new WriteableBitmap(buff);

                    bmp.Render(img, new TranslateTransform());
                    // The count is drawn right-aligned, 12 pixels in from the right edge and 12
                    // down from the top.
                    bmp.Render(tb, new TranslateTransform() { X = -12, Y = 12 });
                    bmp.Invalidate();

                    MemoryStream stream = new MemoryStream();
                    bmp.SaveJpeg(stream, 173, 173, 0, 100);

                    var buffer = stream.ToArray();

                    // Tile pictures from isolated storage have to be under /Shared/ShellContent,
                    // which the isostore URI below points to.
                    Helper.SaveBytesToIsf(buffer, "/Shared/ShellContent/AAA.jpg", false);

                    tileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/AAA.jpg", UriKind.Absolute);

                    // Count is 0 so no separate badge appears; the number is already part of the
                    // picture.
                    tileData.Count = 0;
                    tileData.Title = "Private Camera";

                    tile.Update(tileData);
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Fills a bitmap with one colour. Silverlight stores pixels as premultiplied ARGB, so each
        /// channel is scaled by alpha: with A 255, alpha 256 leaves R unchanged; with A 127, R 200
        /// becomes (200*128)&gt;&gt;8 = 100.
        /// </summary>
        public void Clear(WriteableBitmap bmp, Color color)
        {
            int alpha = color.A + 1;
            int value = color.A << 24 |
                ((byte)((color.R * alpha) >> 8)) << 16 |
                ((byte)((color.G * alpha) >> 8)) << 8 |
                ((byte)((color.B * alpha) >> 8));

            var pixels = bmp.Pixels;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int stride = width * 4;

            // Only the first row is written pixel by pixel; the loop below copies it down to the
            // other rows.
            for (int i = 0; i < width; i++)
            {
                pixels[i] = value;
            }

            // Each copy doubles the filled rows, from the top of the buffer. For height 173 the
            // copies are 1, 2, 4, ... 64 rows, then 45 to finish at row 173.
            int blockRows = 1;
            int offset = 1;
            while (offset < height)
            {
                // BlockCopy counts in bytes, so offsets and lengths use stride, which is 4 bytes
                // per pixel times the width.
                Buffer.BlockCopy(pixels, 0, pixels, offset * stride, blockRows * stride);
                offset += blockRows;
                blockRows = Math.Min(2 * blockRows, height - offset);
            }
        }

    }
}
