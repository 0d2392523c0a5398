/*
 * Sends push notifications to a signed-in device, a guest device and a freshly started device, and
 * checks which page opens. The post id and the category ids in each notification pick the detail
 * page, and a malformed id leaves the app on home. The cold start signs in once, closes that
 * device and starts a new one on the same folder with the notification data passed at launch.
 */
using System.IO;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// Opening a push notification through the host against the site: on the running app and from a cold start.
    /// </summary>
    public class NotificationJobTests
    {
        [Fact]
        public void ANotificationOpensItsPostInThePageOfItsCategory()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);

            // Each notification carries a different set of category ids, and each set leads to a
            // different detail page: one id, several ids, or one id whose page offers a download.
            var works = Open(device, "post_id=173 category_ids=1171", "label: Seeds");
            Assert.Contains("page: NewsDetailPage", works);
            Assert.Contains("label: The Works", works);
            Assert.Contains("button: VIEW", works);
            device.Do("back");

            var shareable = Open(device, "post_id=198 category_ids=5,1085,1638", "label: 1 Thessalonians 5:18.");
            Assert.Contains("page: ShareableImagesDetailPage", shareable);
            device.Do("back");

            Assert.Contains("page: LockscreensDetailPage", Open(device, "post_id=190 category_ids=1638", "button: DOWNLOAD"));
            Assert.Contains("dialog: Download Image | Success.", device.Do("tap DOWNLOAD"));
            // The download lands in the device folder on the host, under sdcard/Pictures, so the
            // file can be checked directly.
            Assert.True(File.Exists(Path.Combine(device.Folder, "sdcard", "Pictures", "Lockscreen Proverbs 35.jpg")));
            device.Do("tap Ok");
            device.Do("back");

            Assert.Contains("label: Writings", Open(device, "post_id=126 category_ids=18", "label: On Saying No"));
            device.Do("back");
            // With no category ids at all the post still opens, under the same category label as
            // the line before.
            Assert.Contains("label: Writings", Open(device, "post_id=163", "label: Seeing the Poor"));
            device.Do("back");

            // A post id that is not a number opens nothing and leaves home showing.
            Assert.Contains("page: MainPage", device.Do("notify post_id=abc category_ids=1171"));

            // A trailing comma in the ids opens nothing, and the app does not crash.
            Assert.Contains("page: MainPage", device.Do("notify post_id=173 category_ids=1171,"));
            Assert.DoesNotContain("FATAL EXCEPTION", device.Log);
        }

        [Fact]
        public void AGuestsNotificationOpensNothing()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);

            Assert.Contains("page: MainPage", device.Do("notify post_id=173 category_ids=1171"));
        }

        [Fact]
        public void AColdStartFromANotificationOpensThePostOverHome()
        {
            using var site = Site.Start();
            string folder;
            // This device only leaves a signed-in session in its folder, and it is disposed before
            // a second device reuses that folder.
            using (var first = Device.StartSignedIn(site))
            {
                folder = first.Folder;
            }
            // The third argument is the device's settings, here none; the remaining strings are
            // handed to the app at launch as notification data.
            using (var device = Device.Start(site, folder, null, "post_id=112", "category_ids=2333"))
            {
                var post = device.WaitFor("label: Hope After the Flood");
                Assert.Contains("page: NewsDetailPage", post);
                Assert.Contains("label: Writings", post);
                // Going back from the post lands on home, which shows the post was opened on top
                // of it.
                Assert.Contains("page: MainPage", device.Do("back"));
            }

            // Blank category ids are none: the post still opens.
            using var blank = Device.Start(site, folder, null, "post_id=113", "category_ids=");
            Assert.Contains("page: NewsDetailPage", blank.WaitFor("label: A Second Look at Summer Films"));
        }

        /// <summary>Opens a notification and answers the screen once its post shows.</summary>
        static string Open(Device device, string data, string text)
        {
            device.Do("notify " + data);
            return device.WaitFor(text);
        }
    }
}
