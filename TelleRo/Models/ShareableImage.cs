/*
 * Maps an image post from JSON with its content, excerpt, author id and name, app content and
 * featured image. ImageUrl has no JsonProperty, so it binds only to a key with its own name.
 */
using Newtonsoft.Json;
using System;

namespace TelleRo.Models
{
    public class ShareableImage
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("date_gmt")]
        public DateTime DateGMT { get; set; }

        [JsonProperty("content")]
        public Content Content { get; set; }

        [JsonProperty("excerpt")]
        public Excerpt Excerpt { get; set; }

        [JsonProperty("author")]
        public int AuthorId { get; set; }

        [JsonProperty("author_name")]
        public string AuthorName { get; set; }

        [JsonProperty("app_content")]
        public string AppContent { get; set; }

        /// <summary>
        /// The image address sits one level down, in FeaturedImage.full.
        /// </summary>
        [JsonProperty("featured_image")]
        public FeaturedImage FeaturedImage { get; set; }
        
        public string ImageUrl { get; set; }
    }
}
