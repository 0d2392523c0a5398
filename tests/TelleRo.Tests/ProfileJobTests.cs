/*
 * Opens the profile from the side menu and changes followed categories, name, country, gender,
 * birthday and photo. Each test then reads the account back from the site's users endpoint to
 * check what was saved. Follow changes are saved when the user leaves the profile, either to Edit
 * Profile or through the menu. Photos come from a small PNG placed in the device's Pictures
 * folder, and the uploaded copy is fetched back and compared byte for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// The profile through the host against the site: followed categories, editing the profile and its photo.
    /// </summary>
    public class ProfileJobTests
    {
        [Fact]
        public async Task TheProfileShowsTheSiteFollowsAndSavesAChangeOnEditProfileAndOnLeavingThroughTheMenu()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);

            var profile = OpenProfile(device);
            Assert.Contains("label: Grace Tan\nbutton: EDIT PROFILE\nrow: DEVOTIONALS | UNFOLLOW |", profile);
            Assert.Contains("row: TRENDING | FOLLOW | What everyone is talking about: | IN THE NEWS | UNFOLLOW | ENTERTAINMENT | FOLLOW\n", profile);
            Assert.Contains("| ART PROJECTS | UNFOLLOW | LOCKSCREENS | FOLLOW |", profile);

            Assert.Contains("row: DEVOTIONALS | FOLLOW |", device.Do("tap UNFOLLOW"));
            device.Do("tap EDIT PROFILE");
            device.WaitFor("button: SAVE");
            // Opening Edit Profile has saved the unfollow, leaving a comma-separated list of two
            // category ids.
            Assert.Equal("2333,1171", (string)(await User(site))["follow_category"]);

            device.Do("tap CANCEL");
            device.Do("tap FOLLOW");
            device.Do("tap hamburger.png");
            device.Do("tap ABOUT");
            device.WaitFor("button: CONTACT US");
            // Following again and leaving through the menu saves once more, and the new id goes at
            // the end, so the list grows from two ids to three.
            Assert.Equal("2333,1171,76", (string)(await User(site))["follow_category"]);
        }

        [Fact]
        public void AGuestIsAskedToLogInForTheProfile()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            device.Do("tap hamburger.png");

            Assert.Contains("dialog:  | You need to login first to see or edit profile. | [OK]", device.Do("tap Hello, Guest"));
        }

        [Fact]
        public async Task EditProfileSavesNameCountryGenderBirthdayAndALibraryPhotoToTheSite()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            var png = PutPicture(device);
            OpenEditProfile(device);

            // The first word of a type command names the entry by its label or current text,
            // quoted when that text has spaces or is empty; the rest becomes the new text.
            device.Do("type \"Grace Tan\" Grace Lim");
            device.Do("type Singapore Malays");
            // Country is picked from the suggestions for the typed text, and the site stores it as
            // a two-letter code.
            device.Do("tap Malaysia");
            Assert.Contains("dialog: Gender |  | [Male] [Female] [Cancel]", device.Do("tap Female"));
            device.Do("tap Male");
            // The birthday entry shows day/month/year, but its input takes year-month-day.
            Assert.Contains("(input: 1995-03-14)", device.Do("tap 14/03/1995"));
            device.Do("type BIRTHDAY 1990-05-01");
            Assert.Contains("entry : Grace Lim\nlabel: GENDER\nentry : Male\nlabel: BIRTHDAY\nentry : 01/05/1990\n", device.Do("tap OK"));
            device.Do("tap ic_photo_camera");
            device.Do("tap Choose from Library");
            device.Do("tap SAVE");
            device.WaitFor("button: EDIT PROFILE");

            var user = await User(site);
            Assert.Equal(new[] { "Grace Lim", "MY", "male", "01", "05", "1990" },
                new[] { "name", "country", "user_gender", "birth_day", "birth_month", "birth_year" }.Select(key => (string)user[key]));
            // custom_pic holds the photo's full address; only its path is fetched, through the
            // site's own HTTP client.
            var photo = new Uri((string)user["custom_pic"]);
            Assert.Equal(png, await site.Http.GetByteArrayAsync(photo.AbsolutePath));
            var menu = device.Do("tap hamburger.png");
            // The menu names its image by the last segment of that address, so it shows the new
            // photo.
            Assert.Contains($"  image: {photo.Segments.Last()}\n  label: Hello, Grace Lim\n", menu);
        }

        [Fact]
        public async Task AnEmptyNameIsRefusedAndACameraPhotoAndItsRemovalAreSaved()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            var png = PutPicture(device);
            OpenEditProfile(device);

            // A type command with no new text empties the name entry.
            device.Do("type \"Grace Tan\"");
            Assert.Contains("dialog: Error | Name cannot be blank", device.Do("tap SAVE"));
            device.Do("tap OK");

            // The emptied entry is named by "" and gets its name back.
            device.Do("type \"\" Grace Tan");
            Assert.Contains("[Remove Profile Picture] [Take Photo] [Choose from Library] [Cancel]", device.Do("tap ic_photo_camera"));
            device.Do("tap Take Photo");
            device.Do("tap SAVE");
            device.WaitFor("button: EDIT PROFILE");
            var photo = new Uri((string)(await User(site))["custom_pic"]);
            Assert.Equal(png, await site.Http.GetByteArrayAsync(photo.AbsolutePath));

            // Saving left the profile page showing, so it is not opened again.
            OpenEditProfile(device, open: false);
            device.Do("tap ic_photo_camera");
            device.Do("tap Remove Profile Picture");
            // With the photo removed, the sheet no longer offers Remove Profile Picture.
            Assert.Contains("dialog:  |  | [Take Photo] [Choose from Library] [Cancel]", device.Do("tap ic_photo_camera"));
            device.Do("tap Cancel");
            device.Do("tap SAVE");
            // Removal saves an empty custom_pic, and the menu falls back to its blank image.
            Assert.Equal("", (string)(await User(site))["custom_pic"]);
            Assert.Contains("  image: blank-96x96.png\n  label: Hello, Grace Tan\n", device.Do("tap hamburger.png"));
        }

        /// <summary>
        /// Opens the profile through the menu greeting and waits for the art row, the last of the
        /// follow rows.
        /// </summary>
        static string OpenProfile(Device device)
        {
            device.Do("tap hamburger.png");
            device.Do("tap Hello, Grace Tan");
            return device.WaitFor("row: ART");
        }

        /// <summary>
        /// Waits for the country entry so the form has loaded before the caller types; open is
        /// false when the profile is already showing.
        /// </summary>
        static void OpenEditProfile(Device device, bool open = true)
        {
            if (open)
                OpenProfile(device);
            device.Do("tap EDIT PROFILE");
            device.WaitFor("entry : Singapore");
        }

        /// <summary>A small PNG in the device's Pictures folder, as the gallery and camera find it.</summary>
        static byte[] PutPicture(Device device)
        {
            var png = Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4EKUERAwQCgArFgWxYLHD6gAAAABJRU5ErkJggg==");
            var pictures = Path.Combine(device.Folder, "sdcard", "Pictures");
            // The folder may not exist on a fresh device, and CreateDirectory does nothing when it
            // does exist.
            Directory.CreateDirectory(pictures);
            File.WriteAllBytes(Path.Combine(pictures, "me.png"), png);
            return png;
        }

        /// <summary>
        /// Reads user 1, the account whose name the signed-in menu greets.
        /// </summary>
        static async Task<JObject> User(Site site) =>
            JObject.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/users/1"));
    }
}
