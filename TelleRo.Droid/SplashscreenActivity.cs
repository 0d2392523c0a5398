/*
 * Shows a full-screen splash theme, blocks the UI thread for three seconds in OnCreate, and then
 * starts MainActivity. NoHistory drops the splash from the back stack once it is left.
 */
using System.Threading;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace TelleRo.Droid
{
    [Activity(Label = "TelleRo", MainLauncher = false, Theme = "@style/Theme.Splash", NoHistory = true)]
    public class SplashscreenActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.AddFlags(WindowManagerFlags.Fullscreen);

            Thread.Sleep(3000);

            this.StartActivity(typeof(MainActivity));
        }
    }
}
