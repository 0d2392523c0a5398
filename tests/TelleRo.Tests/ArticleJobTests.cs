/*
 * Exercises what a reader does on an article against a live Site: liking, following the article's
 * category, listing and posting comments and replies, paging comments, sharing, and the sign-in
 * prompts a guest gets. Each test starts its own Site and a signed-in or guest Device. It drives
 * the screen through Device.Do and WaitFor, then checks the site's REST API for the stored
 * outcome. Likes reads a post's like count, and Follows reads the followed category list of user
 * 1, the account StartSignedIn signs into. Guest returns a guest device already on the newest
 * article.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleRo.Tests
{
    /// <summary>
    /// What a reader does on an article, through the host against the site: like, follow its category, comment, share.
    /// </summary>
    public class ArticleJobTests
    {
        [Fact]
        public async Task LikingAnArticleStoresTheVoteAndUnlikingRemovesIt()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            device.Do("tap From the Streets to the Choir");
            // Waiting for the SHARE button makes sure the article has loaded before its like label
            // is read; an unliked article shows dislike_icon.png.
            Assert.Contains("image: dislike_icon.png\nlabel: 0\n", device.WaitFor("button: SHARE"));

            device.Do("tap dislike_icon.png");
            Assert.Contains("image: like_icon.png\nlabel: 1\n", device.WaitFor("image: like_icon.png"));
            // Post 121 is the opened article; the site must store the like, not just the screen.
            Assert.Equal(1, await Likes(site, 121));

            device.Do("tap like_icon.png");
            Assert.Contains("image: dislike_icon.png\nlabel: 0\n", device.WaitFor("image: dislike_icon.png"));
            Assert.Equal(0, await Likes(site, 121));

            // Reopening the article checks that the unliked state and a count of 0 reload from the
            // site.
            device.Do("back");
            device.Do("tap From the Streets to the Choir");
            Assert.Contains("image: dislike_icon.png\nlabel: 0\n", device.WaitFor("button: SHARE"));
        }

        [Fact]
        public async Task FollowingACategoryFromAnArticleAddsItToTheFollowListAndUnfollowingRemovesIt()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            device.Do("tap From the Streets to the Choir");
            device.WaitFor("button: SHARE");

            // Tapping follow shows a confirmation; CANCEL must leave the icon and the site list
            // unchanged.
            Assert.Contains("YOU ARE NOW FOLLOWING", device.Do("tap follow_icon.png"));
            Assert.Contains("image: follow_icon.png", device.Do("tap CANCEL"));
            // Follows returns the comma-separated list in stored order, so an equality check also
            // fixes where a new category goes.
            Assert.Equal("76,2333,1171", await Follows(site));

            device.Do("tap follow_icon.png");
            device.Do("tap OK");
            device.WaitFor("image: unfollow_icon.png");
            // Confirming with OK appends the article's category, 2339, to the end of the list.
            Assert.Equal("76,2333,1171,2339", await Follows(site));

            // Unfollowing asks its own question, and OK must remove 2339 and restore the first
            // three in order.
            Assert.Contains("WOULD YOU LIKE TO UNFOLLOW?", device.Do("tap unfollow_icon.png"));
            device.Do("tap OK");
            device.WaitFor("image: follow_icon.png");
            Assert.Equal("76,2333,1171", await Follows(site));
        }

        [Fact]
        public async Task CommentsListWithTheirRepliesAndACommentOrReplyIsPosted()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            device.Do("tap READ");
            device.WaitFor("button: SHARE");
            device.Do("tap comment_icon");
            // Waiting for View 1 Reply means the comments have loaded; the reply is only listed
            // after that row is tapped.
            Assert.Contains("John Lim | Thanks for writing this.", device.WaitFor("View 1 Reply"));
            Assert.Contains("This helped me read the news differently. | reply_icon.png | REPLY | blank-96x96.png | Daniel Ong | Glad it helped, Grace!",
                device.Do("tap View 1 Reply"));

            // Submitting with an empty box must give the blank-comment error and send nothing.
            device.Do("enter Add a comment");
            device.WaitFor("dialog: Error | Comment cannot be blank");
            device.Do("tap OK");

            device.Do("type Add a comment... A fine article");
            device.Do("enter Add a comment");
            device.WaitFor("Comment is successfully submitted and waiting for moderation");
            device.Do("tap OK");
            // REPLY on the new comment opens a reply box under it, so the next comment posts as
            // its reply.
            Assert.Contains("Grace Tan | A fine article | reply_icon.png | REPLY | Add a comment...", device.Do("tap REPLY"));
            device.Do("type Add a comment... Thank you");
            device.Do("enter Add a comment");
            device.WaitFor("Comment is successfully submitted and waiting for moderation");

            // Reads back post 111's comments and checks threading: the comment's parent is 0,
            // meaning top level, and the reply's parent is that comment's id.
            var comments = JArray.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/comments?post=111"));
            var comment = comments.Single(c => (string)c["content"]["rendered"] == "<p>A fine article</p>");
            var reply = comments.Single(c => (string)c["content"]["rendered"] == "<p>Thank you</p>");
            Assert.Equal(0, (long)comment["parent"]);
            Assert.Equal((long)comment["id"], (long)reply["parent"]);
        }

        [Fact]
        public void CommentsLoadTheirNextPageOnceAndAPostedCommentShowsWithTheNewestPage()
        {
            using var site = Site.Start();
            using var device = Device.StartSignedIn(site);
            // The notification opens post 112 directly, without going through a feed.
            device.Do("notify post_id=112 category_ids=2333");
            device.WaitFor("label: Hope After the Flood");
            device.Do("tap comment_icon");
            // Flood note 12 is on the first page that loads; the scrolls below load older notes.
            device.WaitFor("Flood note 12");

            device.Do("scroll");
            var all = device.Do("scroll");
            Assert.Contains("Flood note 01", all);
            // Split gives one part more than the number of matches, so after Skip(1) exactly one
            // part means Flood note 12 appears once. If a page were loaded twice the note would
            // repeat.
            Assert.Single(all.Split("Flood note 12").Skip(1));

            device.Do("type Add a comment... Flood note 13");
            device.Do("enter Add a comment");
            device.WaitFor("Comment is successfully submitted and waiting for moderation");
            // After OK the newest page reloads, so the new note 13 must show beside note 12.
            var newest = device.Do("tap OK");
            Assert.Contains("Flood note 13", newest);
            Assert.Contains("Flood note 12", newest);
        }

        [Fact]
        public void SharingAnArticleHandsItsTitleAndLinkToTheShareSheet()
        {
            using var site = Site.Start();
            using var device = Guest(site);

            var screen = device.Do("tap SHARE");

            Assert.Contains("opened: share text/plain: Check out this article \"What the Headlines Miss\" | https://blog.example/what-the-headlines-miss/", screen);
        }

        [Fact]
        public void AGuestIsToldToSignInToLikeFollowOrComment()
        {
            using var site = Site.Start();
            using var device = Guest(site);

            Assert.Contains("You need to login first to like the article.", device.Do("tap dislike_icon.png"));
            device.Do("tap OK");
            Assert.Contains("You need to login first to follow the category.", device.Do("tap follow_icon.png"));
            device.Do("tap OK");
            device.Do("tap comment_icon");
            device.WaitFor("View 1 Reply");

            // The comment box is disabled for a guest, so typing into it yields an error on screen
            // rather than text.
            var screen = device.Do("type \"You need to login first to add comment\" Hello");

            Assert.Contains("error: You need to login first to add comment is disabled", screen);
        }

        /// <summary>A guest on the newest article.</summary>
        static Device Guest(Site site)
        {
            // READ opens the newest article, and waiting for SHARE makes sure it has loaded before
            // the guest helper returns.
            var device = Device.StartAsGuest(site);
            device.Do("tap READ");
            device.WaitFor("button: SHARE");
            return device;
        }

        /// <summary>
        /// Like count of a post on the site: the count of the one stat whose value is 1. Single
        /// throws if no such stat exists or more than one does.
        /// </summary>
        static async Task<int> Likes(Site site, int post) =>
            (int)JObject.Parse(await site.Http.GetStringAsync($"/wp-json/wp/v2/posts/{post}"))["votes"]["stats"].Single(s => (int)s["value"] == 1)["count"];

        /// <summary>
        /// The followed categories stored for user 1, as the site's comma-separated string.
        /// </summary>
        static async Task<string> Follows(Site site) =>
            (string)JObject.Parse(await site.Http.GetStringAsync("/wp-json/wp/v2/users/1"))["follow_category"];
    }
}
