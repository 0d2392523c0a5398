/*
 * Posts new comments to the site's WordPress REST comments endpoint and reads comments back one
 * page at a time. Inserting first checks connectivity, then sends a JSON body with an OAuth header
 * built by ServiceHelpers.GetOauthHeader. Listing uses HttpClientWrapper with post and page query
 * values and takes the total count from the X-WP-Total response header. Insert failures come back
 * as null, while listing failures surface as exceptions.
 */
using Newtonsoft.Json;
using GARBEVEL.Library.Net;
using TelleRo.Helpers;
using TelleRo.Models;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TelleRo.Services
{
    public class CommentService
    {
        /// <summary>
        /// Posts a top-level comment by passing 0 as the parent id, which the request body carries
        /// as Parent.
        /// </summary>
        public async Task<Comment> InsertComment(string comment, long postId)
        {
            return await InsertComment(comment, postId, 0);
        }

        /// <summary>
        /// Returns null when offline, on a non-success status, or when sending or reading throws.
        /// Otherwise it returns the server's copy of the new comment, deserialized from the
        /// response body.
        /// </summary>
        public async Task<Comment> InsertComment(string comment, long postId, long parentCommentId)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }

            var apiEndpoint = "https://portal.example/wp-json/wp/v2/comments";

            // The header is signed for this URL and the POST method, so it only matches a request
            // posted to the same endpoint.
            var authorizationHeader = ServiceHelpers.GetOauthHeader(apiEndpoint, "POST");
            // Parent 0 marks a top-level comment; any other value is sent as the id of the comment
            // being replied to.
            var json = JsonConvert.SerializeObject(new Models.Request.Comment
            {
                Content = comment,
                Parent = parentCommentId,
                Post = postId,
            });

            using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                try
                {
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    client.DefaultRequestHeaders.Add("Authorization", authorizationHeader);

                    var response = await client.PostAsync(apiEndpoint, content);

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert
                                        .DeserializeObject<Comment>
                                        (await response.Content
                                                        .ReadAsStringAsync());
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns one page of a post's comments together with the total number of comments across
        /// all pages. The page value goes to the server as the page query parameter.
        /// </summary>
        public async Task<(List<Comment> comments, int totalCount)> ListComments(long postId, int page)
        {
            var query = new Dictionary<string, string>()
            {
                { "post", $"{postId}" },
                { "page", $"{page}" },
            };

            var apiEndpoint = "https://portal.example/wp-json/wp/v2/comments";

            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint, query);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResult = (await response.Content
                                        .ReadAsStringAsync());

                    // X-WP-Total carries the total over all pages; when the header is missing or
                    // blank, the count falls back to this page's item count.
                    var totalCountString = response.Headers.TryGetValues("X-WP-Total", out var totalCountValues)
                        ? totalCountValues.FirstOrDefault()
                        : null;

                    var result = JsonConvert.DeserializeObject<List<Comment>>(jsonResult);

                    // When a comment has CustomPic, it overwrites all three avatar sizes so the
                    // custom picture shows at every size. Comments without it keep the avatar URLs
                    // from the server.
                    foreach(var item in result)
                    {
                        if(string.IsNullOrWhiteSpace(item.CustomPic))
                        {
                            continue;
                        }

                        item.AuthorAvatarUrls.The24 = item.CustomPic;
                        item.AuthorAvatarUrls.The48 = item.CustomPic;
                        item.AuthorAvatarUrls.The96 = item.CustomPic;
                    }

                    // int.Parse throws on a non-numeric header; the catch below turns that into a
                    // plain Exception. Example: a header of "37" returns 37 even when this page
                    // holds only 10 items.
                    if(!string.IsNullOrWhiteSpace(totalCountString))
                    {
                        return (result,
                                int.Parse(totalCountString));
                    }

                    // Example: with no header and 10 items on the page, the total reported is 10.
                    return (result,
                            result.Count());

                }

                // Thrown inside the try, so the catch below rethrows it as a new Exception with
                // the same message.
                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack trace do not
                // reach the caller.
                throw new Exception(ex.Message);
            }
        }

    }
}
