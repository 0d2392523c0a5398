/*
 * Drives the sign-in options through email sign-in, registration, the guest path, Facebook and
 * logout, checking both the screens and what reached the site. The site's request log is searched
 * to show that typed passwords are absent from it. Restart tests close the first device and start
 * another on its folder, so the session stored there decides the start page. The helpers type into
 * labelled entries and tap buttons in the order each page expects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// Signing in, registering, the guest, Facebook and logging out, through the host against the site.
    /// </summary>
    public class SignInJobTests
    {
        [Fact]
        public void SigningInWithEmailAndPasswordReachesHomeAndTheMenuGreetsTheUser()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);

            SignIn(device, "grace@example.com", "grace123");

            Assert.Contains("label: Hello, Grace Tan", device.Do("tap hamburger.png"));
            // The password travels in the signed header, never in a request's address.
            Assert.Contains("/braralor/authorize?username=grace%40example.com", site.Log);
            Assert.DoesNotContain("grace123", site.Log);
        }

        [Fact]
        public void AWrongPasswordOrABlankEmailIsRefused()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);

            // A wrong password ends on a dialog rather than home, so the wait is for the dialog.
            SignIn(device, "grace@example.com", "grace124", "dialog:");
            Assert.Contains("Email or Password is incorrect", device.Screen);
            device.Do("tap OK");
            // The email is replaced by a single space, which counts as blank.
            device.Do("type EMAIL  ");

            Assert.Contains("dialog: Error | Email cannot be blank", device.Do("tap LOG IN"));
            Assert.Contains("page: SignInPage", device.Screen);
        }

        [Fact]
        public void WithAStoredSessionARestartGoesStraightHome()
        {
            using var site = Site.Start();
            // This device is not in a using block because its Folder is read after Dispose, so the
            // restart runs on the same stored data.
            var first = Device.Start(site);
            SignIn(first, "grace@example.com", "grace123");
            first.Dispose();

            using var device = Device.Start(site, first.Folder);

            Assert.Contains("button: READ", device.WaitFor("page: MainPage"));
            Assert.DoesNotContain("SignInOptionPage", device.Screen);
        }

        [Fact]
        public void LoggingOutLeadsToTheSignInOptionsAndARestartAsksForSignInAgain()
        {
            using var site = Site.Start();
            var first = Device.Start(site);
            SignIn(first, "grace@example.com", "grace123");
            first.Do("tap hamburger.png");
            // Logging out drops the stored session, so the restart on the same folder begins at
            // the sign-in options.
            Assert.Contains("page: SignInOptionPage", first.Do("tap LOG OUT"));
            first.Dispose();

            using var device = Device.Start(site, first.Folder);

            Assert.Contains("page: SignInOptionPage", device.WaitFor("LOG IN OR REGISTER"));
        }

        [Fact]
        public void AGuestSeesTheGuestMenuAndItsLoginLeadsToTheSignInOptions()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);

            var menu = device.Do("tap hamburger.png");

            Assert.Contains("label: Hello, Guest", menu);
            Assert.Contains("page: SignInOptionPage", device.Do("tap LOGIN"));
        }

        [Fact]
        public async Task RegisteringMakesTheAccountWithItsProfileAndTheChosenFollows()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);
            OpenRegister(device);
            device.Do("type NAME* Amy Tan");
            device.Do("type COUNTRY* Singa");
            device.Do("tap Singapore");
            device.Do("tap GENDER");
            device.Do("tap Female");
            device.Do("tap BIRTHDAY");
            device.Do("type DATE 1990-05-17");
            device.Do("tap OK");
            device.Do("tap NEXT");
            // The second page takes the email and password. NEXT shows a summary of everything
            // typed, with the birthday in a short month form.
            var summary = SecondPage(device, "amy@example.com", "amy123", "amy123");

            foreach (var typed in new[] { "Amy Tan", "Singapore", "Female", "MAY. 17, 1990", "amy@example.com" })
                Assert.Contains("label: " + typed, summary);
            device.Do("tap REGISTER");
            device.Do("tap FOLLOW");
            device.Do("tap FOLLOW");
            Assert.Contains("All Done!", device.Do("tap NEXT"));
            device.Do("tap CONTINUE");
            device.WaitFor("page: MainPage");

            // The new account is read back as user 6.
            var user = JObject.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/users/6"));
            // Country is saved as its two-letter code and gender in lower case; the birth day and
            // month are saved as two-digit strings.
            Assert.Equal(("Amy Tan", "SG", "female"), ((string)user["name"], (string)user["country"], (string)user["user_gender"]));
            Assert.Equal(("17", "05", "1990"), ((string)user["birth_day"], (string)user["birth_month"], (string)user["birth_year"]));
            Assert.Equal("76,2333,2332", (string)user["follow_category"]);
            Assert.DoesNotContain("amy123", site.Log);
        }

        [Fact]
        public void RegisteringRefusesDifferentPasswordsAndAKnownEmailAndSkipShowsTheLastPageOnce()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);
            OpenRegister(device);
            device.Do("type NAME* Bo Lee");
            device.Do("type COUNTRY* Singa");
            device.Do("tap Singapore");
            device.Do("tap NEXT");

            // Mismatched passwords are refused with a dialog, and OK leaves the second page open
            // for another try.
            Assert.Contains("Passwords do not match", SecondPage(device, "grace@example.com", "bo1234", "bo1235"));
            device.Do("tap OK");
            SecondPage(device, "grace@example.com", "bo1234", "bo1234");
            // The email belongs to an existing account, so the site refuses it and OK returns to
            // the second page.
            Assert.Contains("dialog: Error | Email address has been registered", device.Do("tap REGISTER"));
            Assert.Contains("page: RegisterSecondPage", device.Do("tap OK"));
            SecondPage(device, "bo@example.com", "bo1234", "bo1234");
            device.Do("tap REGISTER");
            // SKIP jumps straight to the last page. Back from there goes to the first preferences
            // page, not to the last page again.
            Assert.Contains("All Done!", device.Do("tap SKIP"));

            Assert.Contains("page: UserPreferencesFirstPage", device.Do("back"));
        }

        [Fact]
        public void TheForgotAndResetPasswordPagesLoadTheSitesLostPasswordForm()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap LOG IN OR REGISTER");

            // Forgot Password shows the site's lost password form as a web page, and back returns
            // to sign-in.
            Assert.Contains("web: Lost Password", device.Do("tap Forgot Password?"));
            Assert.Contains("page: SignInPage", device.Do("back"));
            device.Do("type EMAIL grace@example.com");
            device.Do("type PASSWORD grace123");
            device.Do("tap LOG IN");
            device.WaitFor("page: MainPage");
            device.Do("tap hamburger.png");
            // With no photo the menu shows the blank image, and tapping it opens the profile.
            device.Do("tap blank-96x96.png");
            device.WaitFor("EDIT PROFILE");
            device.Do("tap EDIT PROFILE");
            device.WaitFor("RESET PASSWORD");

            // The same lost password form opens from Edit Profile, and back returns to the edit
            // page.
            Assert.Contains("web: Lost Password", device.Do("tap RESET PASSWORD"));
            Assert.Contains("label: RESET PASSWORD", device.Do("back"));
        }

        [Fact]
        public async Task FacebookWithAFreeEmailMakesTheAccountAndReachesHome()
        {
            using var site = Site.Start();
            // The token and email go into the device's settings as its Facebook account. An email
            // the site does not know makes a new account, read back as user 6.
            using var device = Facebook(site, "fb-sarah-token", "sarah@example.com");

            device.WaitFor("page: MainPage");

            Assert.Contains("label: Hello, Sarah Koh", device.Do("tap hamburger.png"));
            Assert.Equal("Sarah Koh", (string)JObject.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/users/6"))["name"]);
        }

        [Fact]
        public void FacebookWithARegisteredEmailAsksForThatAccountsPassword()
        {
            using var site = Site.Start();
            using var device = Facebook(site, "fb-john-token", "john@example.com");

            // An email that already has an account leads to a page asking for that account's
            // password, which is refused while empty.
            Assert.Contains("label: john@example.com", device.WaitFor("An account already exist for"));
            Assert.Contains("dialog: Error | Password cannot empty", device.Do("tap LOG IN"));
            device.Do("tap OK");
            device.Do("type PASSWORD john123");
            device.Do("tap LOG IN");
            device.WaitFor("page: MainPage");

            Assert.Contains("label: Hello, John Lim", device.Do("tap hamburger.png"));
        }

        [Fact]
        public void FacebookWithNoAccountOnTheDeviceIsCancelledQuietly()
        {
            using var site = Site.Start();
            // A null token means no Facebook account on the device, so the login ends quietly on
            // the sign-in options with no dialog.
            using var device = Facebook(site, null, null);

            Assert.Contains("page: SignInOptionPage", device.Screen);
            Assert.DoesNotContain("dialog:", device.Screen);
        }

        /// <summary>
        /// until is the text to wait for after LOG IN; a failing sign-in passes a dialog prefix
        /// instead of home.
        /// </summary>
        static void SignIn(Device device, string email, string password, string until = "page: MainPage")
        {
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap LOG IN OR REGISTER");
            device.Do("type EMAIL " + email);
            device.Do("type PASSWORD " + password);
            device.Do("tap LOG IN");
            device.WaitFor(until);
        }

        static void OpenRegister(Device device)
        {
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap LOG IN OR REGISTER");
            device.Do("tap Create one!");
        }

        /// <summary>
        /// Fills the registration second page and returns the screen after NEXT, which holds either
        /// the summary or an error dialog.
        /// </summary>
        static string SecondPage(Device device, string email, string password, string confirm)
        {
            device.Do("type EMAIL* " + email);
            device.Do("type CREATE PASSWORD* " + password);
            device.Do("type CONFIRM PASSWORD* " + confirm);
            return device.Do("tap NEXT");
        }

        /// <summary>
        /// With a null token the settings are null too, so the device starts with no Facebook
        /// values; otherwise both keys are set. It then taps the Facebook login and returns the
        /// device still running for the caller to check.
        /// </summary>
        static Device Facebook(Site site, string token, string email)
        {
            var settings = token == null ? null : new Dictionary<string, string> { ["FACEBOOK_TOKEN"] = token, ["FACEBOOK_EMAIL"] = email };
            var device = Device.Start(site, null, settings);
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap button_login_with_facebook.png");
            return device;
        }
    }
}
