/*
 * Drives the password flows through the phone's commands and checks the screens it prints. Most
 * tests store a password first with SetPassword, then boot, so the app starts already guarded.
 * Each step types into fields by name, presses app bar buttons, and gives message box answers in
 * order. Restart checks that what was saved to storage, not only the state in memory, keeps the
 * guard and the lock.
 */
using System;
using System.Text;
using Xunit;

namespace PrivateCamera.Tests
{
    /// <summary>Passwords, login and help, driven as the phone drives them.</summary>
    public class PasswordTests : PhoneTest
    {
        private static void SetPassword(string password)
        {
            // Puts the last login attempt a century back, well outside the five-minute lock, so a
            // stored password starts with no wait in force.
            new PhotoViewModel { Password = password, LastLoginAttemptTime = DateTime.Now.AddYears(-100) }.SaveSecurityInform();
        }

        [Fact]
        public void APasswordIsCreatedSavedEncryptedAndGuardsTheGallery()
        {
            Boot();
            Assert.Contains("== CreatePasswordPage", Do("tap btnKey"));
            // Saving with both fields empty shows a message; answering "ok" keeps the page, clears
            // the new password field and focuses it again.
            Assert.Contains("txtNewPassword: [] (focus)", Do("bar save", "ok"));
            // Answering "cancel" to the same message leaves the page and returns to the camera.
            Assert.Contains("== CameraPage", Do("bar save", "cancel"));

            Do("tap btnKey");
            Do("type txtNewPassword secret");
            Do("type txtConfirmPassword secreT");
            var screen = Do("bar save");
            Assert.Contains("Passwords don't match", screen);
            // A mismatch is case sensitive ("secret" against "secreT"); both fields are cleared
            // and focus goes back to the first.
            Assert.Contains("txtNewPassword: [] (focus)\nTextBlock: Confirm password\ntxtConfirmPassword: []", screen);

            Do("type txtNewPassword secret");
            Do("type txtConfirmPassword secret");
            screen = Do("bar save");
            Assert.Contains("Password is created", screen);
            Assert.Contains("== CameraPage", screen);
            // Reads security.xml without decrypting it, so the typed password must not appear in
            // the stored bytes.
            Assert.DoesNotContain("secret", Encoding.UTF8.GetString(Helper.ReadBytesFromIsf("security.xml", false)));
            Assert.Contains("== LoginPage", Do("tap btnList"));

            // Restart quits and drops the shared view model, so the guard seen after it can only
            // come from storage.
            Restart();
            Assert.Contains("== LoginPage", Do("tap btnList"));
        }

        [Fact]
        public void ThePasswordIsChangedOnlyWithTheRightCurrentOne()
        {
            SetPassword("old");
            Boot();
            Assert.Contains("== ChangePasswordPage", Do("tap btnKey"));
            Do("type txtOldPassword wrong");
            Do("type txtNewPassword new");
            Do("type txtConfirmPassword new");
            var screen = Do("bar save");
            Assert.Contains("The current password is wrong", screen);
            // A wrong current password clears the current and confirm fields and focuses the
            // current password field.
            Assert.Contains("txtOldPassword: [] (focus)", screen);
            Assert.Contains("txtConfirmPassword: []", screen);

            Do("type txtOldPassword old");
            Do("type txtNewPassword new");
            Do("type txtConfirmPassword new");
            Assert.Contains("== CameraPage", Do("bar save"));
            Do("tap btnList");
            Do("type txtPassword old");
            // After the change, the old password no longer opens the gallery.
            Assert.Contains("Wrong password", Do("bar login"));
            Do("type txtPassword new");
            Assert.Contains("== ViewPage", Do("bar login"));
        }

        [Fact]
        public void TheRightPasswordOpensTheGalleryAndBackLandsOnTheCamera()
        {
            SetPassword("pin");
            Boot();
            Do("tap btnList");
            Do("type txtPassword nip");
            var screen = Do("bar login");
            Assert.Contains("txtWarning: Wrong password. Please try again.", screen);
            Assert.Contains("txtPassword: []", screen);
            Assert.Contains("== CameraPage", Do("back"));

            Do("tap btnList");
            Do("type txtPassword pin");
            Assert.Contains("== ViewPage", Do("bar login"));
        }

        [Fact]
        public void ThreeWrongPasswordsLockTheLoginForFiveMinutesAlsoAfterARestart()
        {
            SetPassword("pin");
            Boot();
            Do("tap btnList");
            // Two wrong tries only warn; the third one below sets the lock.
            for (int i = 0; i < 2; i++)
            {
                Do("type txtPassword nip");
                Do("bar login");
            }
            Do("type txtPassword nip");
            var screen = Do("bar login");
            Assert.Contains("txtWarning: Please wait 300 seconds to try again.", screen);
            // The typed three characters stay in the box as bullets, but the box and the login
            // button are both disabled.
            Assert.Contains("txtPassword: [•••] (disabled)", screen);
            Assert.Contains("[bar] login (disabled)", screen);

            // The lock is read back from storage after a restart, so the login button is disabled
            // again.
            Restart();
            Assert.Contains("[bar] login (disabled)", Do("tap btnList"));
        }

        [Theory]
        [InlineData("/ViewPage.xaml")]
        [InlineData("/ViewSinglePage.xaml")]
        public void WithAPasswordSetThePhotosNeedALogin(string page)
        {
            SetPassword("pin");

            // Opening either photo page directly while a password is set lands on the camera page
            // instead.
            Assert.Contains("== CameraPage", Boot(page));
        }

        [Fact]
        public void HelpOpensFromTheCameraAndBackReturns()
        {
            Boot();

            // The help text comes up from the camera button, and back returns.
            Assert.Contains("Photos stay encrypted inside the app", Do("tap btnHelp"));
            Assert.Contains("== CameraPage", Do("back"));
        }
    }
}
