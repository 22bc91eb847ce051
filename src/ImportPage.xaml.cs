/*
 * Imports one picture from the phone's media library, named by a "token" query parameter, into the
 * app's private photo collection. OnNavigatedTo hands the token to Import. Import shows a preview
 * and starts the view model's asynchronous import. When the import finishes, it adds the photo and
 * asks the user whether to open the private pictures or go back.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Reactive;

namespace PrivateCamera
{
    public partial class ImportPage : PhoneApplicationPage
    {
        public ImportPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            var query = NavigationContext.QueryString;
            // Without a token the page does nothing, so the preview stays empty.
            if (query.ContainsKey("token"))
            {
                Import(query["token"]);
            }
        }

        private void Import(string token)
        {
            var mediaLibrary = new MediaLibrary();
            var picture = mediaLibrary.GetPictureFromToken(token);

            var image = new BitmapImage();
            // With None, the image is decoded at SetSource instead of later, so WriteableBitmap
            // can copy its pixels at once.
            image.CreateOptions = BitmapCreateOptions.None;
            image.SetSource(picture.GetImage());
            importImage.Source = new WriteableBitmap(image);
            // GetImage is called again so the import reads its own stream, not the one the preview
            // already read.
            IObservable<PhotoListItemViewModel> importTask = App.ViewModel.Import(picture.GetImage());
            // ObserveOnDispatcher runs the callbacks on the UI thread, which InsertPhoto,
            // MessageBox and navigation need.
            importTask.ObserveOnDispatcher().Subscribe(newPhoto =>
            {
                App.ViewModel.InsertPhoto(newPhoto);
                if (MessageBox.Show("Do you want to view all private pictures? \nPress OK to continue. \nPress Cancel to go back to Picture viewer.", "Picture has been imported", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // An empty Password goes straight to ViewPage; any other value goes through
                    // LoginPage first.
                    if (App.ViewModel.Password == "")
                    {
                        NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri("/LoginPage.xaml", UriKind.Relative));
                    }
                }
                else
                {
                    // RemoveBackEntry drops the newest back-stack entry, so GoBack goes to the
                    // page before it.
                    NavigationService.RemoveBackEntry();
                    NavigationService.GoBack();
                    return;
                }
            }, (ex) =>
            {
                MessageBox.Show(ex.StackTrace);
            });
        }
    }
}
