/*
 * Starts the site and a device running the app against it, drives the app through text commands
 * and checks the screen text it reports. One test checks the splash with nothing stored; the other
 * enters as a guest and compares home with the newest posts fetched straight from the site.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// The app started through the host against the site, as a user starts it.
    /// </summary>
    public class LaunchJobTests
    {
        [Fact]
        public void WithNoStoredSessionTheSplashLeadsToTheSignInOptions()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);

            var screen = device.WaitFor("LOG IN OR REGISTER");

            Assert.Contains("page: SignInOptionPage", screen);
            Assert.Contains("button: CONTINUE AS GUEST", screen);
        }

        [Fact]
        public async Task AGuestHomeListsTheNewestLatestPosts()
        {
            using var site = Site.Start();
            using var device = Device.Start(site);
            device.WaitFor("CONTINUE AS GUEST");
            device.Do("tap CONTINUE AS GUEST");
            device.Do("tap CONTINUE AS GUEST");

            // Asks the site for the ten newest posts in these categories and keeps their rendered
            // titles, so the expected list follows the site's current data.
            var latest = JArray.Parse(await site.Http.GetStringAsync(
                "/wp-json/wp/v2/posts?categories=2332,2333,2343,2300,2301,2344,2339,1301,18,2123,1171,1638,1085&per_page=10"))
                .Select(post => (string)post["title"]["rendered"]).ToList();
            // Waiting for the last title gives the list time to fill before every title is
            // checked.
            var screen = device.WaitFor(latest.Last());

            Assert.Contains("page: MainPage", screen);
            foreach (var title in latest)
            {
                Assert.Contains(title, screen);
            }
        }
    }
}
