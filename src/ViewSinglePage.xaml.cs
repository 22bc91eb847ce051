/*
 * Shows one photo from the app's view model at a time and lets the user pan, pinch-zoom and flick
 * through the photos. On navigation the photo loads only when the user is logged in or no password
 * is set; otherwise the page goes to the camera page. Each change of photo, whether by flick, the
 * previous and next buttons or a delete, first moves the view model's current Photo and then calls
 * LoadPhoto. LoadPhoto reads the file in the background and then, back on the UI thread, sets the
 * image and resets its zoom and pan.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using JeffWilcox.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Reactive;
using System.Security.Cryptography;

namespace PrivateCamera
{
    public partial class ViewSinglePage : PhoneApplicationPage
    {
        private Point ImagePosition = new Point(0, 0);
        public ViewSinglePage()
        {
            InitializeComponent();
        }

        #region Page Event Handler

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Either condition opens the page, so an empty Password shows photos without any
            // login.
            if (App.ViewModel.IsLogined || App.ViewModel.Password == "")
            {
                this.DataContext = App.ViewModel;
                LoadPhoto();
            }
            else
            {
                // Without access no photo is read and the page is left for the camera page.
                NavigationService.Navigate(new Uri("/CameraPage.xaml", UriKind.Relative));
            }
            base.OnNavigatedTo(e);
        }

        #endregion

        #region Gesture Listener for PhonePhotoViewer

        private void GestureListener_DoubleTap(object sender, GestureEventArgs e)
        {

        }
        private void GestureListener_Tap(object sender, GestureEventArgs e)
        {

        }

        private void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {

        }

        private void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e)
        {
        }

        private void GestureListener_PinchCompleted(object sender, PinchGestureEventArgs e)
        {

        }

        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            // A flick whose source is the image itself changes nothing; only flicks elsewhere on
            // the page switch photos.
            if (e.OriginalSource == imgPhoto)
                return;

            // A positive horizontal velocity moves to the next photo; any other value, zero
            // included, moves to the previous one.
            if (e.HorizontalVelocity > 0)
                App.ViewModel.GetNext();
            else
                App.ViewModel.GetPrevious();
            LoadPhoto();

            // The zoom and pan are cleared at once here, while LoadPhoto clears them again only
            // when the bytes arrive.
            CompositeTransform t = imgPhoto.RenderTransform as CompositeTransform;
            t.ScaleX = 1;
            t.ScaleY = 1;
            t.TranslateX = 0;
            t.TranslateY = 0;

            progressbar.Visibility = Visibility.Collapsed;
        }

        Point _oldFinger1;
        Point _oldFinger2;

        /// <summary>
        /// Both finger positions are kept in page coordinates so the first pinch delta has a
        /// baseline to compare against.
        /// </summary>
        private void OnPinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            this._oldFinger1 = e.GetPosition(this, 0);
            this._oldFinger2 = e.GetPosition(this, 1);
        }

        private void OnPinchDelta(object s, PinchGestureEventArgs e)
        {
            var transform = this.imgPhoto.RenderTransform as CompositeTransform;

            // A centred origin makes the zoom grow and shrink about the image's middle rather than
            // its top-left corner.
            this.imgPhoto.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

            Point newFinger1 = e.GetPosition(this, 0);
            Point newFinger2 = e.GetPosition(this, 1);

            // The factor multiplies the current scale, and the stored positions then move to the
            // new ones, so each delta covers only the motion since the last event; two deltas of
            // 1.1 give a scale of 1.21.
            float scaleFactor = PinchZoom.GetScaleFactor(newFinger1, newFinger2, this._oldFinger1, this._oldFinger2);
            transform.ScaleX *= scaleFactor;
            transform.ScaleY *= scaleFactor;

            this._oldFinger1 = newFinger1;
            this._oldFinger2 = newFinger2;
        }

        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            CompositeTransform t = imgPhoto.RenderTransform as CompositeTransform;
            // Drag offsets add to the current translation, so panning accumulates until a flick or
            // a new load resets it.
            t.TranslateX = t.TranslateX + e.HorizontalChange;
            t.TranslateY = t.TranslateY + e.VerticalChange;
        }

        #endregion

        #region Menu Link

        private void appbuttonExport_Click(object sender, EventArgs e)
        {
            progressExport.Visibility = System.Windows.Visibility.Visible;
            // Observable.ToAsync runs the export off the UI thread, and ObserveOnDispatcher brings
            // both success and error back to it, where the indicator is hidden and a message is
            // shown.
            var async =
                Observable.ToAsync<string>(Helper.ReadAndSaveToCameraRoll).Invoke(App.ViewModel.Photo.BigFile).ObserveOnDispatcher();

            async.Subscribe(
                u =>
                {
                    progressExport.Visibility = System.Windows.Visibility.Collapsed;
                    MessageBox.Show("The photo has been exported to Camera Roll");
                },
                ex=>{ progressExport.Visibility = System.Windows.Visibility.Collapsed; MessageBox.Show(ex.Message); });
        }

        private void appbuttonDelete_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to delete this photo?", "delete photo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.ViewModel.Delete();
                // LoadPhoto shows whichever Photo the view model now holds; when that is null it
                // changes nothing.
                LoadPhoto();
                MessageBox.Show("Photo is deleted.");
            }
        }

        private void appbuttonPrev_Click(object sender, EventArgs e)
        {
            App.ViewModel.GetPrevious();
            LoadPhoto();
        }

        private void appbuttonNext_Click(object sender, EventArgs e)
        {
            App.ViewModel.GetNext();
            LoadPhoto();
        }

        #endregion

        private void LoadPhoto()
        {
            if (App.ViewModel.Photo != null)
            {
                var col = App.ViewModel.PhotoFiles;
                var idx = col.IndexOf(App.ViewModel.Photo);
                // The position is one-based: the third of ten photos has index 2 and shows "3/10".
                App.ViewModel.SlidePos = string.Format("{0}/{1}", idx + 1, col.Count);
                var photo = App.ViewModel.Photo;

                this.progressbar.IsIndeterminate = true;
                this.progressGrid.Visibility = System.Windows.Visibility.Visible;
                // The bytes are read off the UI thread; the callbacks run on the dispatcher, so
                // they can set the image and the overlay.
                var async =
                    Observable.ToAsync<string, bool, byte[]>(Helper.ReadBytesFromIsf).Invoke(photo.BigFile, true).ObserveOnDispatcher();

                async.Subscribe(
                bytes =>
                {
                    if (bytes != null)
                    {
                        MemoryStream stream = new MemoryStream(bytes);
                        this.imgPhoto.Source = stream.ToWriteableBitmap();

                        this.progressGrid.Visibility = System.Windows.Visibility.Collapsed;

                        // Each newly loaded photo starts unzoomed, unpanned and unrotated.
                        CompositeTransform t = imgPhoto.RenderTransform as CompositeTransform;
                        t.TranslateX = 0;
                        t.TranslateY = 0;
                        t.ScaleX = 1;
                        t.ScaleY = 1;
                        t.Rotation = 0;
                    }
                    else
                    {
                        // A read that returns no bytes, or fails below, keeps the stored file and
                        // only closes the loading overlay.
                        this.progressGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                },
                 ex => { this.progressGrid.Visibility = System.Windows.Visibility.Collapsed; });
            }
        }
    }
}
