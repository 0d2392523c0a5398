/*
 * Drives the ART section end to end: a device signed in through Facebook opens an Art Projects
 * work, pages through its gallery to the artist page, toggles a like and posts a comment, while
 * guest devices save lockscreens and shareable images. Each test starts its own Site and Device,
 * which the using declarations dispose when the test ends. Results are read from the screen text
 * that Device.Do and WaitFor return and, for likes, from the site's REST API. OpenArt is the
 * shared route through the side menu, and Likes reads a post's count from the site.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// The ART section through the host against the site: The Works, lockscreens and shareable images.
    /// </summary>
    public class ArtJobTests
    {
        [Fact]
        public async Task AWorkOpensItsGalleryThenTheArtistPageWhereALikeCountsOnTheSite()
        {
            using var site = Site.Start();
            // The FACEBOOK_TOKEN setting is what lets the Facebook button below sign the device in
            // without a guest step.
            using var device = Device.Start(site, settings: new Dictionary<string, string> { ["FACEBOOK_TOKEN"] = "fb-grace-token" });
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap button_login_with_facebook.png");
            device.WaitFor("page: MainPage");

            // The returned screen is the Art Projects list, so its titles can be checked before a
            // work is opened.
            var list = OpenArt(device, "Art Projects");
            Assert.Contains("The Quiet Harbour", list);
            Assert.Contains("Seeds", list);
            device.Do("tap Psalms in Ink");
            // VIEW opens the gallery, and each swipe or Next arrow moves one page, checked by the
            // web text it shows.
            Assert.Contains("web: The Lord is my shepherd", device.Do("tap VIEW"));
            Assert.Contains("web: Green pastures", device.Do("swipe left"));
            Assert.Contains("web: Still waters <Psalm 23:2>", device.Do("tap arrow_right_orange.png"));
            // Swiping past the last gallery page leads to the artist page that is awaited next.
            device.Do("swipe left");

            var artist = device.WaitFor("OTHER WORKS BY");
            Assert.Contains("page: TheWorksAuthorPage", artist);
            Assert.Contains("label: MEI CHEN", artist);
            Assert.Contains("web: Mei is an illustrator who paints the Psalms.", artist);
            Assert.Contains("row: blank-600x400.png | The Quiet Harbour | MAR. 28, 2025 | blank-600x400.png | Seeds", artist);
            // An unliked post shows dislike_icon.png with its count. Tapping it likes the post, so
            // the count goes 1 to 2 and the icon becomes like_icon.png. Tapping like_icon.png
            // undoes this, so the count goes 2 back to 1. Each step is checked on the site too.
            Assert.Contains("image: dislike_icon.png\nlabel: 1\n", artist);
            Assert.Contains("image: like_icon.png\nlabel: 2\n", device.Do("tap dislike_icon.png"));
            // Post 171 is the work's post on the site; the site's count must match the label after
            // each tap.
            Assert.Equal(2, await Likes(site, 171));
            Assert.Contains("image: dislike_icon.png\nlabel: 1\n", device.Do("tap like_icon.png"));
            Assert.Equal(1, await Likes(site, 171));

            // A comment posted from the artist page counts there on the way back.
            device.Do("tap comment_icon.png");
            device.Do("type Add a comment... Lovely work");
            device.Do("enter Add a comment");
            device.WaitFor("Comment is successfully submitted and waiting for moderation");
            device.Do("tap OK");
            // Going back from the comment screen must show the new comment count, 2, on the artist
            // page.
            Assert.Contains("image: comment_icon.png\nlabel: 2\n", device.Do("back"));
            Assert.Contains("opened: share text/plain: Check out this article \"Psalms in Ink\" | https://blog.example/psalms-in-ink/",
                device.Do("tap SHARE THIS POST"));
        }

        [Fact]
        public void ALockscreenDownloadsAsAJpegToPicturesAndAFailedSaveSaysSo()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            var list = OpenArt(device, "Lockscreens");
            // Split yields one more part than there are markers, so more than 10 parts means at
            // least ten lockscreen images are listed.
            Assert.True(list.Split("blank-720x1280.png").Length > 10);
            device.Do("tap blank-720x1280.png");
            var pictures = Path.Combine(device.Folder, "sdcard", "Pictures");
            // The first lockscreen's file name is taken by a folder, so its save fails.
            Directory.CreateDirectory(Path.Combine(pictures, "Lockscreen Psalm 231.jpg"));
            // Saving onto a name held by a folder must surface the Error dialog, not a silent
            // failure.
            Assert.Contains("dialog: Error | Save failed | [Ok]", device.Do("tap DOWNLOAD"));
            device.Do("tap Ok");

            // A swipe, a Next and a Back step move off the first lockscreen, so the next DOWNLOAD
            // saves a lockscreen whose file name is free.
            device.Do("swipe left");
            device.Do("tap arrow_right_orange.png");
            device.Do("tap arrow_left_orange.png");
            Assert.Contains("dialog: Download Image | Success. | [Ok]", device.Do("tap DOWNLOAD"));

            var jpeg = File.ReadAllBytes(Path.Combine(pictures, "Lockscreen Isaiah 4031.jpg"));
            // FF D8 FF is the JPEG start-of-image marker, which shows the saved file really is a
            // JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg.Take(3));

            // At the last lockscreen Next is hidden and DOWNLOAD saves it.
            device.Do("tap Ok");
            // Next is tapped at most 12 times and stops once the arrow disappears, so a list
            // without a hidden arrow cannot loop forever.
            for (int i = 0; i < 12 && device.Screen.Contains("arrow_right_orange.png"); i++)
                device.Do("tap arrow_right_orange.png");
            Assert.Contains("dialog: Download Image | Success. | [Ok]", device.Do("tap DOWNLOAD"));
            Assert.True(File.Exists(Path.Combine(pictures, "Lockscreen 1 John 419.jpg")));
        }

        [Fact]
        public void AShareableImageIsSavedToDownloadAndSharedThroughTheChooser()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            OpenArt(device, "Shareable Images");
            Assert.Contains("label: John 1:16, to share with a friend.", device.Do("tap blank-1080x1080.png"));
            Assert.Contains("label: Deuteronomy 31:8.", device.Do("tap arrow_right_orange.png"));

            var screen = device.Do("tap SHARE");

            var file = Path.Combine(device.Folder, "sdcard", "Download", "You Are Not Alone.jpg");
            // The share intent carries a file-provider content URI for the saved file, with the
            // spaces in its name escaped as %20, inside a chooser titled Share Image.
            Assert.Contains("opened: chooser Share Image: share image/jpg: content://com.tellero.droid.fileprovider/external/Download/You%20Are%20Not%20Alone.jpg", screen);
            // No loading indicator may remain on screen once the share has opened.
            Assert.DoesNotContain("loading:", screen);
            Assert.True(new FileInfo(file).Length > 0);
        }

        /// <summary>
        /// Opens the side menu, then ART, then the named row, and returns the screen that row
        /// shows.
        /// </summary>
        static string OpenArt(Device device, string row)
        {
            device.Do("tap hamburger.png");
            device.Do("tap ART");
            return device.Do("tap " + row);
        }

        static async Task<int> Likes(Site site, int post)
        {
            var json = JObject.Parse(await site.Http.GetStringAsync($"/wp-json/wp/v2/posts/{post}"));
            // Finds the stat whose value is 1, the like entry, and returns its count; First takes
            // the earliest match.
            return (int)json["votes"]["stats"].First(stat => (int)stat["value"] == 1)["count"];
        }
    }
}
