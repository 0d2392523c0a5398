/*
 * Maps one post from JSON. Snake_case keys are bound through JsonProperty, and the other
 * properties are matched by name. Title, Content, Excerpt and Guid share the RenderedContent
 * shape, and votes and ratings share StatsCounter. The "featured_image" object becomes Media, and
 * "category_list" becomes an array of full term objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TelleRo.Helpers;

namespace TelleRo.Models
{
    public class Post
    {
        /// <summary>
        /// Has no JsonProperty, so it is filled only if the JSON carries a key matching its name;
        /// otherwise it stays 0.
        /// </summary>
        public int TotalPostCount { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Json.NET parses the date strings into DateTime; the GMT variants come from their own
        /// "_gmt" keys.
        /// </summary>
        public DateTime Date { get; set; }

        [JsonProperty("date_gmt")]
        public DateTime DateGmt { get; set; }

        public RenderedContent Guid { get; set; }

        public DateTime Modified { get; set; }

        [JsonProperty("modified_gmt")]
        public DateTime ModifiedGmt { get; set; }

        public string Slug { get; set; }

        public string Status { get; set; }

        public string Type { get; set; }

        public string Link { get; set; }

        public RenderedContent Title { get; set; }

        public RenderedContent Content { get; set; }

        public RenderedContent Excerpt { get; set; }

        [JsonProperty("app_content")]
        public string AppContent { get; set; }

        public int Author { get; set; }

        [JsonProperty("author_name")]
        public string AuthorName { get; set; }
        
        [JsonProperty("featured_media")]
        public int FeaturedMedia { get; set; }

        [JsonProperty("comment_status")]
        public string CommentStatus { get; set; }

        [JsonProperty("ping_status")]
        public string PingStatus { get; set; }

        public bool Sticky { get; set; }

        public string Template { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// Holds category ids as plain integers, while CategoryList carries the term objects
        /// themselves.
        /// </summary>
        public List<int> Categories { get; set; }
        
        public StatsCounter Votes { get; set; }
        
        public StatsCounter Ratings { get; set; }

        [JsonProperty("_links")]
        public Links Links { get; set; }

        [JsonProperty("featured_image")]
        public Media Media { get; set; }

        [JsonProperty("category_list")]
        public CategoryList[] CategoryList { get; set; }
    }
}
