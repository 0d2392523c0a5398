/*
 * Serves blog posts, media, votes and authors by combining a local NewsTable store with HTTP calls
 * to the blog's REST endpoints. The GetAll* methods read only stored rows. The GetRemote* methods
 * read stored rows first; when the device is connected, they fetch one server page through
 * GetRemotePosts, then convert and save unseen posts with ToNewsTable so later local reads find
 * them. Both kinds sort newest first by PublishedDate and page the list in memory, returning that
 * page with a count. Single-item fetches rethrow failures as plain exceptions, except the vote
 * lookup, which returns null.
 */
namespace TelleRo.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    using global::TelleRo.Tables;

    using ModernHttpClient;

    using Newtonsoft.Json;

    using GARBEVEL.Library.Data;
    using GARBEVEL.Library.Net;

    using TelleRo.Helpers;
    using TelleRo.Models;

    /// <summary>
    /// Has no fields, so it keeps no state between calls; each call builds its own HTTP client or
    /// goes to the shared NewsTable.Manager store.
    /// </summary>
    public class PostService
    {
        #region Methods

        /// <summary>
        /// Returns one page of the stored posts in a category, plus the count of all distinct
        /// stored posts in it, without any network call. Example: page 3 with perPage 10 skips 20
        /// rows and takes rows 21 to 30. A page below 1 gives a negative skip, which Skip treats as
        /// zero.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetAllPosts(string category, int page, int perPage = 10)
        {
            // Awaiting a 1 ms delay makes the method yield before the synchronous store query, and
            // ConfigureAwait(true) resumes on the captured context.
            await Task.Delay(1).ConfigureAwait(true);
            // Distinct with the PostEqualityParity comparer makes rows that the comparer treats as
            // equal appear only once, both in the count and on the page.
            var allNewsTable = NewsTable.Manager.Search(x => x.CategoryId == category).Distinct(new PostEqualityParity()).ToList();
            var count = allNewsTable.Count();
            // The count is taken from the whole filtered list before paging, so callers can work
            // out how many pages exist.
            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), count);
        }

        /// <summary>
        /// Merges stored and server posts for a category. The returned count is the server's total,
        /// and it stays 0 when the device is offline but cached rows exist.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetRemoteAllPosts(string category, int page, int perPage = 10)
        {
            var allNewsTable = NewsTable.Manager.Search(x => x.CategoryId == category).Distinct(new PostEqualityParity()).ToList();
            var total = 0;
            // The page and per_page values ask the server for the same page that the merged local
            // list is later cut to.
            var query = new Dictionary<string, string>
            {
                { "categories", category },
                { "page", page.ToString() },
                { "per_page", perPage.ToString() },
            };

            // When offline with stored rows, the cached rows are paged and returned without error.
            // When offline with no stored rows, an exception is thrown.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                var (results, totalCount) = await this.GetRemotePosts(query);
                total = totalCount;
                foreach (var post in results)
                {
                    // Matching on NewsId stops an already stored post from being saved twice.
                    // Stored rows are left unchanged, even if the server copy differs.
                    var newsTable = allNewsTable.FirstOrDefault(x => x.NewsId == post.Id);
                    if (newsTable == null)
                    {
                        // The requested category becomes the row's CategoryId, so a later
                        // GetAllPosts for this category finds the row.
                        newsTable = this.ToNewsTable(post, category);
                        allNewsTable.Add(newsTable);
                        NewsTable.Manager.Save(newsTable);
                    }
                }
            }
            else if (!allNewsTable.Any())
            {
                throw new Exception("No internet access");
            }

            // Paging runs on the merged list sorted by PublishedDate, so the page can include
            // stored posts that were not in the server's page.
            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), total);
        }

        /// <summary>
        /// Same as GetAllPosts, but selects stored rows by author id instead of category.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetAllPostsByAuthor(int authorId, int page, int perPage = 10)
        {
            await Task.Delay(1).ConfigureAwait(true);
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId).Distinct(new PostEqualityParity()).ToList();
            var count = allNewsTable.Count();
            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), count);
        }

        /// <summary>
        /// Also drops the row whose NewsId equals postIdToExclude before counting and paging.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetAllPostsByAuthor(int authorId, int postIdToExclude, int page, int perPage = 10)
        {
            await Task.Delay(1).ConfigureAwait(true);
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId).Where(x => x.NewsId != postIdToExclude).Distinct(new PostEqualityParity()).ToList();
            var count = allNewsTable.Count();
            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), count);
        }

        /// <summary>
        /// Filters by author and category together and drops postIdToExclude; the count reflects
        /// all three filters.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetAllPostsByAuthor(int authorId, string categoryId, int postIdToExclude, int page, int perPage = 10)
        {
            await Task.Delay(1).ConfigureAwait(true);
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId && x.CategoryId == categoryId).Where(x => x.NewsId != postIdToExclude).Distinct(new PostEqualityParity()).ToList();
            var count = allNewsTable.Count();
            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), count);
        }

        /// <summary>
        /// Author counterpart of GetRemoteAllPosts, with the same merge, save and offline rules.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetRemoteAllPostsByAuthor(int authorId, int page, int perPage = 10)
        {
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId).Distinct(new PostEqualityParity()).ToList();
            var total = 0;
            var query = new Dictionary<string, string>
            {
                { "author", authorId.ToString() },
                { "page", page.ToString() },
                { "per_page", perPage.ToString() },
            };

            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                var (results, totalCount) = await this.GetRemotePosts(query);
                total = totalCount;
                foreach (var post in results)
                {
                    var newsTable = allNewsTable.FirstOrDefault(x => x.NewsId == post.Id);
                    if (newsTable == null)
                    {
                        // No category was requested here, so CategoryId is derived from the post's
                        // own category list through ParseHelper.
                        newsTable = this.ToNewsTable(post, ParseHelper.CategoryToCategoryId(post.Categories).ToString());
                        allNewsTable.Add(newsTable);
                        NewsTable.Manager.Save(newsTable);
                    }
                }
            }
            else if (!allNewsTable.Any())
            {
                throw new Exception("No internet access");
            }

            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), total);
        }

        /// <summary>
        /// Sends exclude to the server and applies the same exclusion to stored rows, so the
        /// excluded post comes from neither source.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetRemoteAllPostsByAuthor(int authorId, int postIdToExclude, int page, int perPage = 10)
        {
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId).Where(x => x.NewsId != postIdToExclude).Distinct(new PostEqualityParity()).ToList();
            var total = 0;
            var query = new Dictionary<string, string>
            {
                { "author", authorId.ToString() },
                { "page", page.ToString() },
                { "per_page", perPage.ToString() },
                { "exclude", postIdToExclude.ToString() },
            };

            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                var (results, totalCount) = await this.GetRemotePosts(query);
                total = totalCount;
                foreach (var post in results)
                {
                    var newsTable = allNewsTable.FirstOrDefault(x => x.NewsId == post.Id);
                    if (newsTable == null)
                    {
                        newsTable = this.ToNewsTable(post, ParseHelper.CategoryToCategoryId(post.Categories).ToString());
                        allNewsTable.Add(newsTable);
                        NewsTable.Manager.Save(newsTable);
                    }
                }
            }
            else if (!allNewsTable.Any())
            {
                throw new Exception("No internet access");
            }

            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), total);
        }

        /// <summary>
        /// Sends category, author and exclude together. New rows take the requested categoryId
        /// rather than one derived from the post.
        /// </summary>
        public async Task<(List<NewsTable> posts, int count)> GetRemoteAllPostsByAuthor(int authorId, string categoryId, int postIdToExclude, int page, int perPage = 10)
        {
            var allNewsTable = NewsTable.Manager.Search(x => x.AuthorId == authorId && x.CategoryId == categoryId).Where(x => x.NewsId != postIdToExclude).Distinct(new PostEqualityParity()).ToList();
            var total = 0;
            var query = new Dictionary<string, string>
            {
                { "categories", categoryId },
                { "author", authorId.ToString() },
                { "page", page.ToString() },
                { "per_page", perPage.ToString() },
                { "exclude", postIdToExclude.ToString() },
            };

            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                var (results, totalCount) = await this.GetRemotePosts(query);
                total = totalCount;
                foreach (var post in results)
                {
                    var newsTable = allNewsTable.FirstOrDefault(x => x.NewsId == post.Id);
                    if (newsTable == null)
                    {
                        newsTable = this.ToNewsTable(post, categoryId);
                        allNewsTable.Add(newsTable);
                        NewsTable.Manager.Save(newsTable);
                    }
                }
            }
            else if (!allNewsTable.Any())
            {
                throw new Exception("No internet access");
            }

            return (allNewsTable.OrderByDescending(x => x.PublishedDate).Skip((page - 1) * perPage).Take(perPage).ToList(), total);
        }

        public async Task<Post> GetPost(int id)
        {
            // The id is appended as a path segment; for example, id 42 requests posts/42.
            var uri = new Uri("https://blog.example/wp-json/wp/v2/posts/" + id.ToString());
            var httpClient = new HttpClientWrapper();
            try
            {
                var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<Post>(jsonString);
                }

                // A non-success status is thrown here and then caught below, so it reaches the
                // caller the same way as a network or parsing failure.
                throw new Exception("Not success");
            }
            catch (Exception exception)
            {
                // Callers receive a plain Exception that carries only the original message.
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Unlike the other fetches, this request is signed with an Authorization header and never
        /// throws: a non-success status or any exception yields null.
        /// </summary>
        public async Task<VoteResponse> GetVotePost(int id)
        {
            var url = "https://blog.example/wp-json/wp/v2/votes";
            var query = new Dictionary<string, string> { { "post", id.ToString() } };
            // The header is built from the same URL, method and post parameter that the request
            // below sends, so those values must stay in step with it.
            var header = ServiceHelpers.GetOauthHeader(url, "GET", query);

            // The using block disposes the client and its native message handler once the call
            // ends.
            using (var httpClient = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", header);
                    var response = await httpClient.GetAsync($"{url}?post=" + id.ToString()).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The endpoint answers with a list; only its first entry is returned, or
                        // null when the list is empty.
                        return JsonConvert.DeserializeObject<List<VoteResponse>>(jsonString).FirstOrDefault();
                    }

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public async Task<Media> GetMedia(int mediaId)
        {
            // Fetches one media item by id, with the same error handling as GetPost: failures are
            // rethrown as a plain Exception with the message.
            var uri = new Uri("https://blog.example/wp-json/wp/v2/media/" + mediaId.ToString());
            var httpClient = new HttpClientWrapper();
            try
            {
                var response = await httpClient.GetAsync(uri).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<Media>(jsonString);
                }

                throw new Exception("Error");
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        public async Task<(List<Post>, int)> SearchPosts(string searchWord, int page)
        {
            // The search word and page are placed in the URL path rather than in a query string.
            var url = "https://blog.example/wp-json/wp/v2/search/" + searchWord + "/" + page.ToString();
            var httpClient = new HttpClientWrapper();
            try
            {
                var response = await httpClient.GetAsync(url).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var posts = JsonConvert.DeserializeObject<List<Post>>(jsonString);
                    // The count is the number of posts in this response only, not a total across
                    // pages.
                    return (posts, posts.Count);
                }

                throw new Exception("Not success");
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Shared by all GetRemote* methods; the query dictionary is handed to the wrapper together
        /// with the base posts URL.
        /// </summary>
        public async Task<(List<Post>, int)> GetRemotePosts(Dictionary<string, string> query)
        {
            var url = "https://blog.example/wp-json/wp/v2/posts";
            var httpClient = new HttpClientWrapper();
            try
            {
                var response = await httpClient.GetAsync(url, query).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var posts = JsonConvert.DeserializeObject<List<Post>>(jsonString);
                    // X-WP-Total holds the number of matching posts across all pages. Example: a
                    // header of 57 with per_page 10 returns the 10 posts and 57.
                    var totalHeaderStr = response.Headers.TryGetValues("X-WP-Total", out var totalHeaderValues) ? totalHeaderValues.FirstOrDefault() : null;
                    if (!string.IsNullOrWhiteSpace(totalHeaderStr))
                    {
                        return (posts, int.Parse(totalHeaderStr));
                    }

                    // Without the header, the count falls back to the number of posts on this
                    // page.
                    return (posts, posts.Count);
                }

                throw new Exception("Not success");
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        public async Task<Author> GetAuthor(string id)
        {
            // The id string is appended to the users path as given.
            var url = "https://blog.example/wp-json/wp/v2/users/" + id;
            var httpClient = new HttpClientWrapper();
            try
            {
                var response = await httpClient.GetAsync(url).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<Author>(jsonString);
                }

                throw new Exception("Error");
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Builds an unsaved row from a server post; callers save it themselves. CategoryId stays
        /// null when no category is passed.
        /// </summary>
        public NewsTable ToNewsTable(Post post, string categoryId = null)
        {
            return new NewsTable
            {
                CategoryId = categoryId,
                Content = post.Content.Rendered,
                AppContent = post.AppContent,
                AuthorName = post.AuthorName,
                NewsId = post.Id,
                ImageUrl = post.Media?.Source,
                ImageHeight = Constants.ListImageHeight,
                Title = WebUtility.HtmlDecode(post.Title.Rendered),
                AuthorId = post.Author,
                Link = post.Link,
                LikeCount = post.Votes.Stats[1].Count.ToString(),
                RawCategories = string.Join(",", post.Categories),
                Excerpt = post.Excerpt.Clean,
                PublishedDate = post.Date,
                PublishedDateGMT = post.DateGmt
            };
        }
        #endregion
    }
}
