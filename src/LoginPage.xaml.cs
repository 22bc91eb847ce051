/*
 * Password gate in front of ViewPage: a correct entry marks the shared view model as logged in and
 * navigates on. After three failed attempts, input and the first app bar button are disabled until
 * more than five minutes have passed since the last attempt. The failure count and last-attempt
 * time live on App.ViewModel, which is saved after every attempt, and the lock is checked again
 * whenever the page is shown. The back key sends the user to CameraPage instead of leaving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PrivateCamera
{
    public partial class LoginPage : PhoneApplicationPage
    {
        /// <summary>
        /// Lock length in seconds, five minutes.
        /// </summary>
        private const int WAIT_TIME_IN_SECONDS = 5 * 60;

        // Constructor
        public LoginPage()
        {
            InitializeComponent();
            
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Arriving with three or more recorded failures makes Disable decide whether the lock
            // is still running or has expired.
            if (App.ViewModel.FailedLoginAttempts >= 3)
            {
                this.Disable();
            }
            
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Drops the newest back-stack entry each time the page is left.
            this.NavigationService.RemoveBackEntry();
            
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CameraPage.xaml", UriKind.Relative));
            // The phone's own back action would close the app once the back stack is empty.
            e.Cancel = true;
            // RemoveBackEntry returns null once the back stack is empty, which ends the loop.
            var entry = NavigationService.RemoveBackEntry();
            while (entry != null)
            {
                entry = NavigationService.RemoveBackEntry();
            }
        }

        private void txtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets new typing replace whatever is already in the box.
            txtPassword.SelectAll();
        }

        private void Disable()
        {
            // Elapsed whole seconds since the last attempt: a failure at 12:00:00 checked at
            // 12:01:40 gives 100, so the message asks for 200 more seconds.
            int timeInSeconds = (int)(DateTime.Now - App.ViewModel.LastLoginAttemptTime).TotalSeconds;
            // Strictly greater, so at exactly 300 seconds the page is still locked and shows "wait
            // 0 seconds".
            if (timeInSeconds > WAIT_TIME_IN_SECONDS)
            {
                this.txtPassword.IsEnabled = true;
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                // Resetting the count lets the user make three fresh attempts before the next
                // lock.
                App.ViewModel.FailedLoginAttempts = 0;
            }
            else
            {
                this.txtPassword.IsEnabled = false;
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                // The remaining time is computed only when Disable runs, so the text shows the
                // value from that moment.
                this.txtWarning.Text = string.Format("Please wait {0} seconds to try again.", WAIT_TIME_IN_SECONDS - timeInSeconds);
                this.txtWarning.Visibility= System.Windows.Visibility.Visible;
            }
        }

        private void txtPassword_TextInputStart(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            this.txtWarning.Visibility =  System.Windows.Visibility.Collapsed;
            
        }

        private void appbuttonLogin_Click(object sender, EventArgs e)
        {
            this.txtWarning.Visibility = System.Windows.Visibility.Collapsed;
            // A plain ordinal string comparison with the password stored on the view model.
            if (this.txtPassword.Password == App.ViewModel.Password)
            {
                App.ViewModel.IsLogined = true;
                this.txtWarning.Visibility = System.Windows.Visibility.Collapsed;
                App.ViewModel.FailedLoginAttempts = 0;
                App.ViewModel.LastLoginAttemptTime = DateTime.Now;
                NavigationService.Navigate(new Uri("/ViewPage.xaml", UriKind.Relative));
            }
            else
            {
                App.ViewModel.FailedLoginAttempts += 1;
                // Every failure moves the timestamp, so the five-minute lock counts from the third
                // failure.
                App.ViewModel.LastLoginAttemptTime = DateTime.Now;
                if (App.ViewModel.FailedLoginAttempts < 3)
                {                   
                    this.txtWarning.Text = "Wrong password. Please try again.";
                    this.txtPassword.Password = "";
                    this.txtPassword.Focus();
                }
                else
                {
                    // Because the timestamp was just set, elapsed time is about 0 here and Disable
                    // always locks.
                    this.Disable();
                }

                this.txtWarning.Visibility = System.Windows.Visibility.Visible;
            }
            // Runs after success and failure alike, so the count and timestamp are saved for the
            // next visit.
            App.ViewModel.SaveState();
        }

    }
}
