using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace PrivateCamera
{
    public partial class App : Application
    {
        private static PhotoViewModel viewModel = null;

        private static DateTime lastTime = DateTime.Now;

        /// <summary>
        /// One view model for the whole app, made on first use.
        /// </summary>
        public static PhotoViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                    viewModel = new PhotoViewModel();

                return viewModel;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();

            RootFrame = new PhoneApplicationFrame();
            // The photo viewer's extras menu starts the app with a token, which goes to the import.
            RootFrame.UriMapper = new ImportUriMapper();
            RootVisual = RootFrame;
        }

        public static void GetMemoryUsage(string text)
        {
            var checkpoint = new MemoryCheckpoint(text, DeviceStatus.ApplicationCurrentMemoryUsage);
            Debug.WriteLine("{0}: {1} bytes", checkpoint.Text, checkpoint.MemoryUsage);
        }

        /// <summary>
        /// Writes the time since the last call; restart sets the mark anew.
        /// </summary>
        public static void GetTimeUsage(string text, bool restart = false)
        {
            var now = DateTime.Now;
            if (restart)
                lastTime = now;
            Debug.WriteLine("{0}: {1} ms", text, (now - lastTime).TotalMilliseconds);
            lastTime = now;
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            if (!ViewModel.IsDataLoaded)
                ViewModel.LoadData();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            if (!ViewModel.IsDataLoaded)
                ViewModel.LoadData();
        }
    }

    /// <summary>
    /// Sends /CameraPage.xaml?token=NAME to /ImportPage.xaml?token=NAME.
    /// </summary>
    public class ImportUriMapper : UriMapperBase
    {
        public override Uri MapUri(Uri uri)
        {
            var text = uri.OriginalString;
            if (text.Contains("token="))
                return new Uri(text.Replace("/CameraPage.xaml", "/ImportPage.xaml"), UriKind.Relative);

            return uri;
        }
    }
}
