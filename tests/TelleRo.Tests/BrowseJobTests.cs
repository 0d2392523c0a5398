/*
 * Checks browsing against a live Site: the side menu rows and the home view they switch to, the
 * paged Latest feed, the Following tab for a guest and a signed-in user, category and topic lists,
 * search, and an article with its author page. Most tests first ask the site's REST API which
 * posts a list should hold, then wait on the device for the last title so the whole list is on
 * screen before each title is checked. Posts, Title, Titles and Has are small readers over the
 * site's post JSON. Every test starts its own Site and Device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TelleRo.Helpers;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// Browsing through the host against the site: the side menu, the home feeds, categories, topics,
    /// search, an article and its author.
    /// </summary>
    public class BrowseJobTests
    {
        /// <summary>
        /// The categories of the Latest feed. Site queries built from it must match what the home
        /// screen lists.
        /// </summary>
        const string LatestCategories = "2332,2333,2343,2300,2301,2344,2339,1301,18,2123,1171,1638,1085";

        [Fact]
        public void MenuRowsChangeTheHomeViewAndBackLeavesTheProfileDetailForTheProfile()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);

            device.Do("tap READ");
            // Opening an article first makes the later menu taps start from an article page.
            device.WaitFor("page: NewsDetailPage");
            device.Do("tap hamburger.png");
            device.Do("tap TRENDING");
            // Choosing In The News must return to MainPage and retitle its list, not open a new
            // page.
            var screen = device.Do("tap In The News");
            Assert.Contains("page: MainPage", screen);
            Assert.Contains("label: In The News", screen);
            // Its article, opened with no category, shows In The News as followed.
            device.Do("tap READ");
            device.WaitFor("image: unfollow_icon.png");
            device.Do("back");

            device.Do("tap hamburger.png");
            device.Do("tap Hello");
            device.WaitFor("EDIT PROFILE");
            device.Do("tap EDIT PROFILE");
            device.WaitFor("button: SAVE");
            // Back from the edit form must land on the profile detail with EDIT PROFILE, and the
            // SAVE button must be gone.
            screen = device.Do("back");
            Assert.Contains("button: EDIT PROFILE", screen);
            Assert.DoesNotContain("button: SAVE", screen);

            device.Do("tap hamburger.png");
            // A menu row taken from the profile must replace it with the Devotionals list.
            screen = device.Do("tap DEVOTIONALS");
            Assert.Contains("label: Devotionals", screen);
            Assert.DoesNotContain("EDIT PROFILE", screen);
        }

        [Fact]
        public async Task LatestLoadsTheNextPageOnScrollAndOpensEachKindOfPost()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            // Page 1 is held for the taps at the end, which pick posts from it by category.
            var firstPage = await Posts(site, $"categories={LatestCategories}&per_page=10");
            var thirdPage = Titles(await Posts(site, $"categories={LatestCategories}&per_page=10&page=3"));

            // Page 2 loads as the end of page 1 shows; scrolling to the end loads page 3, whose first post
            // joins the last row shown, and the next scroll shows the rest.
            device.WaitFor(Title((await Posts(site, $"categories={LatestCategories}&per_page=10&page=2")).First()));
            // This scroll reaches the end of page 2 and starts page 3.
            device.Do("scroll");
            device.WaitFor(thirdPage.First());
            var screen = device.Do("scroll");
            // Every page 3 title must be on screen after the second scroll.
            foreach (var title in thirdPage)
                Assert.Contains(title, screen);

            // A post in 1085 must open the shareable-image page and a post in 1638 the lockscreen
            // page.
            device.Do("tap " + Title(firstPage.First(post => Has(post, 1085))));
            Assert.Contains("label: Shareable Images", device.WaitFor("page: ShareableImagesDetailPage"));
            device.Do("back");
            device.Do("tap " + Title(firstPage.First(post => Has(post, 1638))));
            Assert.Contains("DOWNLOAD", device.WaitFor("page: LockscreensDetailPage"));
            device.Do("back");
            // Picks, from the second post onward, a post in none of 1085, 1638 and 1171; it must
            // open on NewsDetailPage.
            var article = Title(firstPage.Skip(1).First(post => !Has(post, 1085) && !Has(post, 1638) && !Has(post, 1171)));
            device.Do("tap " + article);
            Assert.Contains("page: NewsDetailPage", device.WaitFor("label: " + article));
        }

        [Fact]
        public async Task FollowingAsksAGuestToLogInAndListsTheFollowedCategoriesOfASignedInUser()
        {
            using var site = Site.Start();
            // The guest starts with the FacebookGrace token set, so the later Facebook login signs
            // in as the user who follows 76, 2333 and 1171.
            using var device = Device.StartAsGuest(site, FacebookGrace);

            var screen = device.Do("tap Following");
            Assert.Contains("You are not following any categories.", screen);
            // A guest asking to pick categories is told to log in first.
            Assert.Contains("You need to login first to follow categories", device.Do("tap SELECT CATEGORIES TO FOLLOW"));
            device.Do("tap OK");

            device.Do("tap hamburger.png");
            device.Do("tap LOGIN");
            device.Do("tap button_login_with_facebook.png");
            device.WaitFor("page: MainPage");
            device.Do("tap Following");
            // The followed feed must match the site's posts for the three followed categories.
            var followed = await Posts(site, "categories=76,2333,1171&per_page=10");
            screen = device.WaitFor(Title(followed.Last()));
            foreach (var title in Titles(followed))
                Assert.Contains(title, screen);
            // FAITH-DRIVEN STORIES is absent because it is not one of the three followed
            // categories.
            Assert.DoesNotContain("FAITH-DRIVEN STORIES", screen);
        }

        [Fact]
        public async Task EachCategoryOfTheMenuListsItsPostsUnderItsTitle()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            device.Do("tap hamburger.png");
            device.Do("tap TRENDING");
            device.Do("tap FEATURES");

            // Each entry pairs a menu row with the title its list shows and the site category it
            // lists; the Ask row is titled Ask YMI.
            var rows = new (string Row, string Title, int Category)[]
            {
                ("DEVOTIONALS", "Devotionals", 76), ("In The News", "In The News", 2333), ("Entertainment", "Entertainment", 2332),
                ("Faith-driven Stories", "Faith-driven Stories", 2339), ("Editor's Picks", "Editor's Picks", 1294),
                ("Opinions", "Opinions", 18), ("Ask", "Ask YMI", 2116),
            };
            foreach (var (row, title, category) in rows)
            {
                device.Do("tap hamburger.png");
                device.Do("tap " + row);
                // Without per_page the site's default page size applies, and the device must list
                // all of that page.
                var posts = Titles(await Posts(site, $"categories={category}"));
                // Waiting for the last title first means the full list is on screen before each
                // title is checked.
                var screen = device.WaitFor(posts.Last());
                Assert.Contains("label: " + title, screen);
                foreach (var post in posts)
                    Assert.Contains(post, screen);
            }

            // The last-listed Ask YMI post was already waited for in the loop, so it is on screen
            // to tap.
            var first = Title((await Posts(site, "categories=2116")).Last());
            device.Do("tap " + first);
            Assert.Contains("page: NewsDetailPage", device.WaitFor("label: " + first));
        }

        [Fact]
        public async Task ATopicListsAllItsSubTopicsAndAChosenSubTopicOnlyItsOwn()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            device.Do("tap hamburger.png");
            device.Do("tap TOPICS");
            device.Do("tap Faith");
            // The Faith topic lists posts from all of its sub-topic categories, taken from
            // Constants.FaithSubcategories.
            var all = await Posts(site, "categories=" + string.Join(",", Constants.FaithSubcategories.AllKeys));
            var screen = device.WaitFor(Title(all.Last()));
            Assert.Contains("label: Faith", screen);
            foreach (var title in Titles(all))
                Assert.Contains(title, screen);

            // A sub-topic with no posts (PRAYER) leaves the next one chosen to list its own.
            Assert.Contains("row: BIBLE READING", device.Do("tap ALL"));
            device.Do("tap PRAYER");
            device.Do("tap PRAYER");
            device.Do("tap BATTLING SIN");
            var own = await Posts(site, "categories=2303");
            screen = device.WaitFor(Title(own.Last()));
            Assert.Contains("label: BATTLING SIN", screen);
            foreach (var title in Titles(all))
                Assert.Equal(Titles(own).Contains(title), screen.Contains(title));

            // The article keeps the sub-topic it was opened from, not its first one (BIBLE READING).
            device.Do("tap " + Title(own.Last()));
            Assert.Contains("label: BATTLING SIN", device.WaitFor("label: " + Title(own.Last())));
        }

        [Fact]
        public async Task SearchListsMatchesOrSaysNoneAndOpensAResultThatWasNeverCached()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            device.Do("tap hamburger.png");
            // An empty search gives a prompt instead of running.
            Assert.Contains("Please enter a search term", device.Do("enter SEARCH"));
            device.Do("tap OK");
            device.Do("type SEARCH zqxw");
            device.Do("enter SEARCH");
            // A term with no matches must show No articles found.
            device.WaitFor("No articles found");

            device.Do("tap hamburger.png");
            device.Do("type SEARCH prayer");
            device.Do("enter SEARCH");
            // The device's results are compared with page 1 of the site's search for the same
            // term.
            var found = JArray.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/search/prayer/1")).ToList();
            var screen = device.WaitFor(Title(found.Last()));
            foreach (var title in Titles(found))
                Assert.Contains(title, screen);

            // Editor's Picks is not in the Latest feed, so this post was never stored on the device.
            var result = found.First(post => Has(post, 1294));
            device.Do("tap " + Title(result));
            screen = device.WaitFor("label: " + Title(result));
            Assert.Contains("page: NewsDetailPage", screen);
            Assert.DoesNotContain("Load failed", screen);
        }

        [Fact]
        public async Task AnArticleShowsItsTextAndTheCommentAndLikeCountsOfTheSite()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            var post = (await Posts(site, $"categories={LatestCategories}&per_page=1")).Single();
            var comments = await site.Http.GetAsync($"/wp-json/wp/v2/comments?post={post["id"]}&page=1");

            device.Do("tap READ");
            // Waiting for any web text means the article body has rendered.
            var screen = device.WaitFor("web: ");
            Assert.Contains("label: " + Title(post), screen);
            // The byline is the author's name and the post date as MMM. dd, yyyy, upper-cased, so
            // the month shows as its three-letter abbreviation with a dot.
            Assert.Contains("label: " + $"{post["author_name"]} | {(DateTime)post["date"]:MMM. dd, yyyy}".ToUpper(), screen);
            // Only the first paragraph's inner text is checked; the non-greedy match stops at the
            // first </p>.
            Assert.Contains("web: " + Regex.Match((string)post["content"]["rendered"], "<p>(.*?)</p>").Groups[1].Value, screen);
            // The comment label must equal the X-WP-Total header, the site's total comment count
            // for the post, not the count on one page.
            Assert.Contains($"comment_icon\nlabel: {comments.Headers.GetValues("X-WP-Total").Single()}\n", screen);
            // The like label is checked against the count of the second entry in the post's vote
            // stats.
            Assert.Contains($"dislike_icon.png\nlabel: {post["votes"]["stats"][1]["count"]}\n", screen);
        }

        [Fact]
        public async Task TheAuthorsNameOpensTheProfileWithTheirOtherArticles()
        {
            using var site = Site.Start();
            using var device = Device.StartAsGuest(site);
            var post = (await Posts(site, $"categories={LatestCategories}&per_page=1")).Single();
            // The author's other posts: the first five, leaving out the opened one, which must not
            // appear on the profile.
            var others = await Posts(site, $"author={post["author"]}&page=1&per_page=5&exclude={post["id"]}");
            var author = JObject.Parse(await site.Http.GetStringAsync($"/wp-json/wp/v2/users/{post["author"]}"));

            device.Do("tap READ");
            device.WaitFor("web: ");
            device.Do("tap " + ((string)post["author_name"]).ToUpper());
            var screen = device.WaitFor(Title(others.Last()));
            Assert.Contains("page: AuthorProfilePage", screen);
            Assert.Contains("label: OTHER ARTICLES BY " + ((string)post["author_name"]).ToUpper(), screen);
            Assert.Contains("label: " + post["author_name"], screen);
            // The profile shows the author's description as plain text, so HTML tags are stripped
            // before comparing.
            Assert.Contains("web: " + Regex.Replace((string)author["description"], "<[^>]+>", ""), screen);
            foreach (var title in Titles(others))
                Assert.Contains(title, screen);
            Assert.DoesNotContain(Title(post), screen);

            // Tapping a listed title must open that article.
            device.Do("tap " + Title(others[1]));
            Assert.Contains("page: NewsDetailPage", device.WaitFor("label: " + Title(others[1])));
        }

        // The device's Facebook account is linked to Grace, who follows 76, 2333 and 1171.
        static readonly Dictionary<string, string> FacebookGrace = new Dictionary<string, string> { ["FACEBOOK_TOKEN"] = "fb-grace-token" };

        /// <summary>
        /// Fetches one page of posts for the query and returns them in the site's order.
        /// </summary>
        static async Task<List<JToken>> Posts(Site site, string query) =>
            JArray.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/posts?" + query)).ToList();

        /// <summary>
        /// A post's rendered title, which is how the device labels it.
        /// </summary>
        static string Title(JToken post) => (string)post["title"]["rendered"];

        static List<string> Titles(IEnumerable<JToken> posts) => posts.Select(Title).ToList();

        /// <summary>
        /// Whether the post lists the category among its categories.
        /// </summary>
        static bool Has(JToken post, int category) => post["categories"].Values<int>().Contains(category);
    }
}
