/*
 * A photo gallery page that binds the app's shared photo list to two list boxes, one shown per
 * orientation. Pinch gestures zoom and pan the content panel through a running scale and position.
 * Selected photos can be exported or deleted in a background loop that reports progress, and one
 * cancel button serves both loops. The photo chooser imports new photos. PhotoListItemViewModel is
 * the item type, and its change notifications keep the bound views current. OnNavigatedTo must run
 * before any pinch, because it installs the transform that the zoom code writes to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Devices;
using Microsoft.Phone.Reactive;

namespace PrivateCamera
{
    /// <summary>
    /// One photo in the list: the paths of a large and a small image file plus a selection flag.
    /// Each setter raises PropertyChanged only when the value really changes, so bound views
    /// refresh without redundant notifications.
    /// </summary>
    public class PhotoListItemViewModel : INotifyPropertyChanged
    {
        private string _file;
        public string BigFile
        {
            get
            {
                return _file;
            }
            set
            {
                if (value != _file)
                {
                    _file = value;
                    NotifyPropertyChanged("BigFile"); // 将每一个property的更改通知外面
                }
            }
        }
        private string _smallFile;

        public string SmallFile
        {
            get
            {
                return _smallFile;
            }
            set
            {
                if (value != _smallFile)
                {
                    _smallFile = value;
                    NotifyPropertyChanged("SmallFile");
                }
            }
        }


        /// <summary>
        /// The export and delete handlers act only on items with this flag set, and the select-all
        /// and deselect-all menu items write it in bulk.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {

            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected"); // 将每一个property的更改通知外面
                }
            }
        }




        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check lets the setters run before any binding has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    public partial class ViewPage : PhoneApplicationPage
    {
        public ViewPage()
        {
            InitializeComponent();
            
            // OnNavigatedTo attaches this same listener to both list boxes, so a pinch on either
            // one drives the shared zoom state.
            listener.PinchStarted += OnPinchStarted;
            listener.PinchDelta += OnPinchDelta;
        }

        /// <summary>
        /// Swaps which list box is visible before the base handling runs.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            SetListBoxOrientation(e.Orientation);
            base.OnOrientationChanged(e);
        }

        /// <summary>
        /// TotalImageScale and ImagePosition accumulate the zoom and pan applied to ContentPanel
        /// across pinch gestures, and OnNavigatedTo resets them.
        /// </summary>
        private GestureListener listener = new GestureListener();
        private double TotalImageScale = 1.0d;
        private Point ImagePosition = new Point(0, 0);

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The gallery opens when the user has logged in or Password equals the empty string.
            // Otherwise the user is sent to the camera page.
            if (App.ViewModel.IsLogined || App.ViewModel.Password == "")
            {
                DataContext = App.ViewModel.PhotoFiles;
                // Applies the current orientation at once, so the right list box shows before any
                // orientation change arrives.
                SetListBoxOrientation(Orientation);
                // UpdateImage casts RenderTransform to CompositeTransform, so one must be in place
                // before the first pinch. The zoom starts anew with it.
                ContentPanel.RenderTransform = new CompositeTransform();
                TotalImageScale = 1.0d;
                ImagePosition = new Point(0, 0);

                //设置list的datasource及gesture的监听（zoom in zoom out）
                photoListBoxHorizantal.ItemsSource = App.ViewModel.PhotoFiles;
                photoListBoxHorizantal.SetValue(GestureService.GestureListenerProperty, listener);

                photoListBoxVertical.ItemsSource = App.ViewModel.PhotoFiles;
                photoListBoxVertical.SetValue(GestureService.GestureListenerProperty, listener);
            }
            else
            {
                NavigationService.Navigate(new Uri("/CameraPage.xaml", UriKind.Relative));
            }
            base.OnNavigatedTo(e);
        }

        //如果是设置了密码的话，这里要进行返回处理
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CameraPage.xaml", UriKind.Relative));
            // The phone's own back action would start a second navigation.
            e.Cancel = true;
        }

        /// <summary>
        /// Any landscape value shows the horizontal list box and any portrait value shows the
        /// vertical one. Other values, such as None, leave both as they are.
        /// </summary>
        private void SetListBoxOrientation(PageOrientation orientation)
        {
            switch (orientation)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                    photoListBoxHorizantal.Visibility = System.Windows.Visibility.Visible;
                    photoListBoxVertical.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case PageOrientation.Portrait:
                case PageOrientation.PortraitUp:
                case PageOrientation.PortraitDown:
                    photoListBoxHorizantal.Visibility = System.Windows.Visibility.Collapsed;
                    photoListBoxVertical.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Disposing exportCancel sets the flag the export loop checks, so a running export stops
        /// before its next photo once the page is left.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (exportCancel != null) exportCancel.Dispose();
            base.OnNavigatedFrom(e);
        }


        /// <summary>
        /// Hands the tapped item over through App.ViewModel.Photo, then opens the single-photo
        /// page. The item is the tapped element's DataContext, and it becomes null if that is not a
        /// PhotoListItemViewModel.
        /// </summary>
        private void Button_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            App.ViewModel.Photo = (sender as FrameworkElement).DataContext as PhotoListItemViewModel;
            NavigationService.Navigate(new Uri("/ViewSinglePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Holds the cancel flag of the latest export. It is set only when an export subscribes, so
        /// it stays null until the first export.
        /// </summary>
        private IDisposable exportCancel;


        private void appButtonExportAll_Click(object sender, EventArgs e)
        {
            // The selection is copied into a list, so the loop works on a fixed set even if
            // IsSelected changes during the export.
            var selected = App.ViewModel.PhotoFiles.Where(i => i.IsSelected).ToList();
            int total = selected.Count;
            int exported = 0;
            if (total > 0)
            {
                this.btnCancel.IsEnabled = true;
                this.txtCurrent.Text = "";
                this.progressExport.Visibility = System.Windows.Visibility.Visible;
                // The work starts only on Subscribe. Cancel disposes only the BooleanDisposable,
                // which the loop polls before each photo, so a photo already being saved still
                // finishes and the subscription still hears of it and of the end.
                var export = Observable.CreateWithDisposable<int>(
                    (IObserver<int> o) =>
                    {

                        // A fresh flag each run replaces exportCancel, so the cancel button
                        // reaches only the latest export.
                        var cancel = new BooleanDisposable();
                        exportCancel = cancel;

                        // Observable.Start runs the loop off the UI thread, so the observer calls
                        // arrive on a background thread; the subscriber therefore posts its UI
                        // updates through Dispatcher.BeginInvoke.
                        Observable.Start(() =>
                        {
                            for (int i = 0; i < total; i++)
                            {
                                // Example with 5 selected and cancel pressed while the third photo
                                // is saving: the third still finishes, the loop breaks before the
                                // fourth, and the final message reports 3.
                                if (cancel.IsDisposed)
                                    break;
                                else
                                {
                                    Helper.ReadAndSaveToCameraRoll(selected[i].BigFile); // 读取大图
                                    exported += 1;
                                    o.OnNext(exported);
                                }
                            }
                            // OnCompleted follows both a full run and a cancelled one, so the
                            // subscriber hides the progress panel in either case.
                            o.OnCompleted();
                        });

                        return cancel;
                    }

                );

                // Subscribing is what runs the factory above, which starts the loop and stores
                // exportCancel.
                export.Subscribe
                    (
                    (int i) =>
                    {
                        // The string is built on the background thread, and only the text
                        // assignment is posted to the UI thread. For the second of 5 photos it
                        // reads "exporting to Camera Roll", a line break, then "2/5".
                        var msg = string.Format("exporting to Camera Roll \n {0}/{1}", i, total);
                        Dispatcher.BeginInvoke(() =>
                        {
                            this.txtCurrent.Text = msg;
                        }
                            );
                    }
                    ,
                    () =>
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            this.progressExport.Visibility = System.Windows.Visibility.Collapsed;
                            // exported is the count shared by the closures, so this shows how many
                            // photos were saved before a cancel took effect.
                            MessageBox.Show(string.Format("{0} photos have been exported to Camera Roll", exported));
                        }
                        );
                    }
                    );



            } // 超过0的才往下执行
            else
            {
                MessageBox.Show("Please select the photos that you want to export.");
            }

        }


        private void photoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// One cancel button serves both export and delete by disposing whichever cancel flag
        /// exists.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Either flag may belong to a run that has already ended, and disposing it then has no
            // visible effect.
            if (exportCancel != null) exportCancel.Dispose();
            if (deleteCancel != null) deleteCancel.Dispose();
            this.txtCurrent.Text = "cancelling";
            // The button stays disabled until the next export or delete enables it again. The
            // short vibration acknowledges the tap.
            this.btnCancel.IsEnabled = false;
            VibrateController.Default.Start(TimeSpan.FromSeconds(0.1));

        }

        /// <summary>
        /// Same hand-over as Button_Tap, for taps on the image element.
        /// </summary>
        private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            App.ViewModel.Photo = (sender as FrameworkElement).DataContext as PhotoListItemViewModel;
            NavigationService.Navigate(new Uri("/ViewSinglePage.xaml", UriKind.Relative));
        }

        #region 缩放处理 + 左右移动 (2014-09-19)

        /// <summary>
        /// Records both finger positions relative to the page and resets _oldScaleFactor to 1, so
        /// the first delta of a gesture measures from its start.
        /// </summary>
        private void OnPinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            _oldFinger1 = e.GetPosition(this, 0);
            _oldFinger2 = e.GetPosition(this, 1);
            _oldScaleFactor = 1;
        }

        private Point _oldFinger1;
        private Point _oldFinger2;
        private double _oldScaleFactor;

        private void OnPinchDelta(object s, PinchGestureEventArgs e)
        {
            // DistanceRatio is the finger spread relative to the start of the gesture, so dividing
            // by the previous ratio gives the step since the last event. Ratios of 1.2 then 1.5
            // give steps of 1.2 and 1.25, and their product, 1.5, matches the total.
            double scaleFactor = e.DistanceRatio / _oldScaleFactor;

            // get all the information on the pinch
            Point currentFinger1 = e.GetPosition(this, 0);
            Point currentFinger2 = e.GetPosition(this, 1);

            Point delta = GetTranslationDelta(
                                currentFinger1,
                                currentFinger2,
                                _oldFinger1,
                                _oldFinger2,
                                ImagePosition,
                                scaleFactor);

            // update the points
            _oldFinger1 = currentFinger1;
            _oldFinger2 = currentFinger2;
            // Storing the raw ratio, not the step, keeps the next division relative to this event.
            _oldScaleFactor = e.DistanceRatio;

            // apply to image
            UpdateImage(scaleFactor, delta);
        }

        /// <summary>
        /// Multiplies the running scale by the step, adds the pan delta, and writes both to
        /// ContentPanel's CompositeTransform. The cast relies on the transform installed in
        /// OnNavigatedTo.
        /// </summary>
        private void UpdateImage(double scaleFactor, Point delta)
        {
            // update the image
            TotalImageScale *= scaleFactor;
            ImagePosition = new Point(ImagePosition.X + delta.X, ImagePosition.Y + delta.Y);

            CompositeTransform transform = ContentPanel.RenderTransform as CompositeTransform;
            transform.ScaleX = TotalImageScale;
            transform.ScaleY = TotalImageScale;
            transform.TranslateX = ImagePosition.X;
            transform.TranslateY = ImagePosition.Y;
        }

        /// <summary>
        /// Scales the content position about each old finger point by scaleFactor, moves it with
        /// that finger, and averages the two results, so the content follows the fingers while
        /// zooming. With position (0,0), both fingers moving from (100,100) to (110,100), and
        /// scaleFactor 1, each new position is (10,0), so the delta is a plain pan of (10,0).
        /// </summary>
        private Point GetTranslationDelta(Point currentFinger1, Point currentFinger2,
                                                              Point oldFinger1, Point oldFinger2,
                                                              Point currentPosition, double scaleFactor)
        {
            Point newPos1 = new Point(
                currentFinger1.X + (currentPosition.X - oldFinger1.X) * scaleFactor,
                currentFinger1.Y + (currentPosition.Y - oldFinger1.Y) * scaleFactor);

            Point newPos2 = new Point(
                currentFinger2.X + (currentPosition.X - oldFinger2.X) * scaleFactor,
                currentFinger2.Y + (currentPosition.Y - oldFinger2.Y) * scaleFactor);

            Point newPos = new Point(
                (newPos1.X + newPos2.X) / 2,
                (newPos1.Y + newPos2.Y) / 2);

            return new Point(newPos.X - currentPosition.X, newPos.Y - currentPosition.Y);
        }


        #endregion


        /// <summary>
        /// Setting IsSelected on every item raises PropertyChanged for each one, so the bound views
        /// update.
        /// </summary>
        private void appMenuSelectAll_Click(object sender, EventArgs e)
        {
            foreach (PhotoListItemViewModel pi in App.ViewModel.PhotoFiles)
            {
                pi.IsSelected = true;
            }
        }

        private void appMenuDeselectAll_Click(object sender, EventArgs e)
        {
            foreach (PhotoListItemViewModel pi in App.ViewModel.PhotoFiles)
            {
                pi.IsSelected = false;
            }
        }

        /// <summary>
        /// The cancel flag of the latest deletion, which btnCancel_Click disposes together with
        /// exportCancel.
        /// </summary>
        IDisposable deleteCancel;

        private void appButtonDelete_Click(object sender, EventArgs e)
        {

            // The selection is copied into a list, and the subscriber later indexes into this copy
            // by the running count.
            var selected = App.ViewModel.PhotoFiles.Where(i => i.IsSelected).ToList();
            int total = selected.Count;
            int deleted = 0;
            if (total > 0)
            {
                this.btnCancel.IsEnabled = true;
                this.txtCurrent.Text = "";
                this.progressExport.Visibility = System.Windows.Visibility.Visible;
                var deletion = Observable.CreateWithDisposable<int>(
                    (IObserver<int> o) =>
                    {

                        var cancel = new BooleanDisposable();
                        // As in the export, cancel stops the loop and leaves the subscription.
                        deleteCancel = cancel;

                        Observable.Start(() =>
                        {
                            for (int i = 0; i < total; i++)
                            {
                                if (cancel.IsDisposed)
                                    break;
                                else
                                {
                                    Helper.DeletePicture(selected[i].BigFile);
                                    deleted += 1;
                                    // The running count doubles as a 1-based index into selected
                                    // for the subscriber.
                                    o.OnNext(deleted);
                                }
                            }
                            // The deletion never calls OnCompleted; the loop posts the
                            // hide-and-report step itself, after a full run or a cancel.
                            Dispatcher.BeginInvoke(() =>
                            {
                                this.progressExport.Visibility = System.Windows.Visibility.Collapsed;
                                MessageBox.Show(string.Format("{0} photos have been deleted", deleted));
                            }
                            );
                        });
                        return cancel;
                    }

                );
                deletion.Subscribe
                    (
                    (int i) =>
                    {
                        var msg = string.Format("deleting ... \n {0}/{1}", i, total);
                        Dispatcher.BeginInvoke(() =>
                        {
                            // selected[i - 1] is the photo just deleted, because deletions run in
                            // list order. A count of 3 removes selected[2], and PhotoCount is then
                            // refreshed from the smaller collection.
                            App.ViewModel.PhotoFiles.Remove(
                                selected[i - 1]
                                );
                            App.ViewModel.PhotoCount = App.ViewModel.PhotoFiles.Count;
                            this.txtCurrent.Text = msg;
                        }
                            );
                    }
                    );


            } // 超过0的才往下执行
            else
            {
                MessageBox.Show("Please select the photos that you want to delete.");
            }

        }

        private void appButtonImport_Click(object sender, EventArgs e)
        {
            // Lets the user pick an existing photo or take a new one with the camera.
            PhotoChooserTask task = new PhotoChooserTask();
            task.ShowCamera = true;
            task.Completed += new EventHandler<PhotoResult>(task_Completed);
            task.Show();

        }

        void task_Completed(object sender, PhotoResult e)
        {
            // IsLogined is set before the result is checked, so the login check in OnNavigatedTo
            // passes when the page returns from the chooser. ChosenPhoto is null when nothing was
            // chosen, and then nothing more happens.
            App.ViewModel.IsLogined = true;
            if(e.ChosenPhoto != null)
            {
                this.progressGrid.Visibility = System.Windows.Visibility.Visible;
                var pipe = App.ViewModel.Import(e.ChosenPhoto);
               // ObserveOnDispatcher runs both handlers on the UI thread, so they can touch
               // controls and show message boxes directly, unlike the export and delete
               // subscribers.
               pipe.ObserveOnDispatcher().Subscribe(newPhoto => 
               {
                   App.ViewModel.InsertPhoto(newPhoto);
                   this.progressGrid.Visibility = System.Windows.Visibility.Collapsed;
                   MessageBox.Show("The picture has been imported successfully.");
               }, ex => 
               {
                   this.progressGrid.Visibility = System.Windows.Visibility.Collapsed;
                   MessageBox.Show(ex.StackTrace);
               });
            }
        }

        private void appMenuBuy_Click(object sender, EventArgs e)
        {
            // Opens the store detail page for the application named by ContentIdentifier.
            var marketplaceDetailTask = new MarketplaceDetailTask()
            {
                ContentType = MarketplaceContentType.Applications,
                ContentIdentifier = "YOUR_MARKETPLACE_APP_ID"
            };

            marketplaceDetailTask.Show();

        }

       

    }
}
