/*
 * Lets the user replace the app's password, which is kept on the shared App.ViewModel. A single
 * app bar button handler checks the current password, then the new one and its confirmation. It
 * either stores the new password and leaves, or clears fields and moves the focus for another try.
 * The view model's state is saved at the end of every branch, failures included.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;

namespace PrivateCamera
{
    /// <summary>
    /// change password page: the current password first, then the new one twice
    /// </summary>
    public partial class ChangePasswordPage : PhoneApplicationPage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // A wrong current password clears all three boxes, so nothing typed earlier carries
            // into the retry.
            if (txtOldPassword.Password != App.ViewModel.Password)
            {
                MessageBox.Show("The current password is wrong");

                txtOldPassword.Password = "";
                txtNewPassword.Password = "";
                txtConfirmPassword.Password = "";

                txtOldPassword.Focus();
            }
            else if (txtNewPassword.Password == "")
            {
                //no password
                var msgBox = MessageBox.Show("Press OK to enter a password. \nIf you don't want a password, press Cancel button to return to camera.", "No password", MessageBoxButton.OKCancel);
                // An empty new password is never stored: OK keeps the user on the page at the new
                // box, and Cancel leaves with the old password unchanged.
                if (msgBox == MessageBoxResult.OK)
                {
                    txtNewPassword.Focus();
                }
                else
                {
                    NavigationService.GoBack();
                }
            }
            else if (txtNewPassword.Password == txtConfirmPassword.Password)
            {
                App.ViewModel.Password = txtNewPassword.Password;
                App.ViewModel.FailedLoginAttempts = 0;
                App.ViewModel.LastLoginAttemptTime = System.DateTime.Now.AddYears(100);
                MessageBox.Show("Password is changed");

                NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("Passwords don't match");

                txtNewPassword.Password = "";
                txtConfirmPassword.Password = "";

                txtNewPassword.Focus();
            }

            //save to local storage
            App.ViewModel.SaveState();
        }
    }
}
