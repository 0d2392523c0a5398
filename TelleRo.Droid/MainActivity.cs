using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Analytics;
using GARBEVEL.Library.Droid.Services;
using GARBEVEL.Library.Droid.Social;
using Xamarin.Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TelleRo.Droid
{
    /// <summary>
    /// Hosts the Forms app. A push notification that starts the app puts its post_id and
    /// category_ids on the launch intent; they are handed to the app to open that post.
    /// </summary>
    [Activity(Label = "TelleRo", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        ICallbackManager _CallbackManager;

        public FirebaseAnalytics FirebaseAnalytic { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);

            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;

            FirebaseAnalytic = FirebaseAnalytics.GetInstance(this);
            SharingCenter.ShareContext = this;

            _CallbackManager = CallbackManagerFactory.Create();
            FacebookLoginService.Init(_CallbackManager);

            int.TryParse(Intent.GetStringExtra("post_id"), out var postId);
            // Blank category ids are none, as App treats them.
            var categoryIdsExtra = Intent.GetStringExtra("category_ids");
            var categoryIds = string.IsNullOrWhiteSpace(categoryIdsExtra) ? null : categoryIdsExtra.Split(',')
                .Where(x => int.TryParse(x, out _)).Select(int.Parse).ToList();

            LoadApplication(new App(postId, categoryIds));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            _CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }
    }
}
