/*
 * Receives the browser redirect for any ymi-app scheme URI after Apple sign-in. It hands the full
 * URI string to the shared IAppleSignInService, resolved through the Forms DependencyService, and
 * then closes itself right away.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using TelleRo.Services;
using Xamarin.Forms;

namespace TelleRo.Droid
{
    [Activity(LaunchMode = LaunchMode.SingleTop, NoHistory = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "ymi-app")]
    public class AppleSignInCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var appleSignInDataUri = Intent.Data;

            var dataString = appleSignInDataUri.ToString();
            DependencyService.Get<IAppleSignInService>().Callback(dataString);

            // Finish, together with NoHistory, keeps this pass-through screen off the back stack,
            // so Back returns to the screen that started sign-in.
            Finish();
        }
    }
}
