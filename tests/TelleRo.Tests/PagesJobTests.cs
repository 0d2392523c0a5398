/*
 * Opens the side menu, signed in or as a guest, and follows its About, Contribute and Donate
 * entries. Links the app hands on show in the screen text as "opened:" lines. The mail links carry
 * the profile's name, country and age in their body, and a guest's carry blanks.
 */
using System;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// The site's pages in the side menu, through the host against the site: About and its links, Contribute and the
    /// guidelines, Donate.
    /// </summary>
    public class PagesJobTests
    {
        [Fact]
        public void AboutShowsTheOverviewItsIconsOpenTheirPagesAndContactUsMailsTheUsersNameAndCountry()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            device.Do("tap hamburger.png");
            device.Do("tap ABOUT");
            Assert.Contains("web: We are a magazine for young adults who want to live out their faith every day.",
                device.WaitFor("button: CONTACT US"));

            // Each icon tap opens one link. The screen returned after CONTACT US still holds all
            // the earlier opened lines, so one Contains checks the four links and the mail in
            // their order.
            foreach (var icon in new[] { "twitter", "facebook", "instagram", "whatsapp" })
                device.Do($"tap {icon}_icon_square.png");
            Assert.Contains("opened: https://www.twitter.com/ministry_example\nopened: https://www.facebook.com/ministryexample\n" +
                "opened: https://www.instagram.com/ministry_example/?hl=en\nopened: https://ministry.example/subscribe/#whatsapp\n" +
                "opened: mailto:contribute@ministry.example?subject=[Contact Us]&body=Name: Grace Tan\nCountry: Singapore\nMessage:",
                device.Do("tap CONTACT US"));
        }

        [Fact]
        public void ContributeShowsItsPageAndBothGuidelinesAndSubmitMailsTheProfilesNameAgeAndCountry()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            device.Do("tap hamburger.png");
            device.Do("tap CONTRIBUTE");
            device.WaitFor("web: Write, draw or photograph for us.");

            device.Do("tap VIEW CREATIVE GUIDELINES");
            // Each guidelines page is its own view. BACK from the first returns to Contribute,
            // while BACK from the second goes to home.
            Assert.Contains("page: CreativeGuidelinesView", device.WaitFor("web: Send original artwork at 2000 pixels wide"));
            Assert.Contains("web: Write, draw or photograph for us.", device.Do("tap BACK"));
            device.Do("tap VIEW WRITERS GUIDELINES");
            Assert.Contains("page: WritersGuidelinesView", device.WaitFor("web: Articles run 800 to 1200 words."));
            Assert.Contains("page: MainPage", device.Do("tap BACK"));

            // The expected age is the years since the birth year, less one while this year's
            // birthday has not yet come. For example, in a year thirty after the birth year, a run
            // before the birthday expects 29 and a run on or after it expects 30.
            var today = DateTime.Today;
            var age = today.Year - 1995 - (today < new DateTime(today.Year, 3, 14) ? 1 : 0);
            Assert.Contains($"opened: mailto:contribute@contributions.example?subject=[Contribute]&body=Name: Grace Tan\nAge: {age}\nCountry: Singapore",
                device.Do("tap SUBMIT CONTRIBUTION"));
        }

        [Fact]
        public void DonateOpensTheBrowserFromAnArticleAndFromHomeAndAGuestsMailsCarryNoProfile()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            device.Do("tap READ");
            device.WaitFor("button: SHARE");
            device.Do("tap hamburger.png");
            // Donate from inside an article and Donate from home open different addresses, so both
            // are checked.
            Assert.Contains("opened: https://www.ministry.example/donate", device.Do("tap DONATE"));

            Assert.Contains("page: MainPage", device.Do("back"));
            device.Do("tap hamburger.png");
            Assert.Contains("opened: https://ministry.example/donate", device.Do("tap DONATE"));
            device.Do("tap CONTRIBUTE");
            device.WaitFor("web: Write, draw or photograph for us.");
            // A guest has no profile, so the name, age and country in the mail body stay empty.
            Assert.Contains("body=Name: \nAge: \nCountry:", device.Do("tap SUBMIT CONTRIBUTION"));
            device.Do("tap hamburger.png");
            device.Do("tap ABOUT");
            device.WaitFor("button: CONTACT US");
            Assert.Contains("body=Name: \nCountry: \nMessage:", device.Do("tap CONTACT US"));
        }
    }
}
