using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace PrivateCamera
{
    /// <summary>
    /// enter new password page
    /// </summary> 

    public partial class CreatePasswordPage : PhoneApplicationPage
    {
        public CreatePasswordPage()
        {
            InitializeComponent();
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // An empty new password is checked first, so an empty confirm box alone never counts
            // as a mismatch.
            if (txtNewPassword.Password == "")
            {
                //no password
                var msgBox = MessageBox.Show("Press OK to enter a password. \nIf you don't want a password, press Cancel button to return to camera.", "No password", MessageBoxButton.OKCancel);
                if (msgBox == MessageBoxResult.OK)
                {
                    txtNewPassword.Focus();
                }
                else
                {
                    //no password, go back to camera
                    NavigationService.GoBack();
                }
            }
            else if (txtNewPassword.Password == txtConfirmPassword.Password)
            {
                //matching password, described all info to app to save to local storage
                App.ViewModel.Password = txtNewPassword.Password;
                // SaveState below runs on every branch, including Cancel and mismatch, so these
                // values are written as soon as they are set.
                App.ViewModel.FailedLoginAttempts = 0;
                // Setting the last attempt a hundred years ahead, together with zero failures,
                // gives the new password a clean login history.
                App.ViewModel.LastLoginAttemptTime = System.DateTime.Now.AddYears(100);
                MessageBox.Show("Password is created");

                //go back to app home page
                NavigationService.GoBack();
            }
            else
            {
                //different password between text field's
                MessageBox.Show("Passwords don't match");

                //clear for retry
                txtNewPassword.Password = "";
                // Both boxes are cleared so the user cannot keep one stale entry and retype only
                // the other.
                txtConfirmPassword.Password = "";

                txtNewPassword.Focus();
            }

            //save to local storage
            App.ViewModel.SaveState();
        }
    }
}
