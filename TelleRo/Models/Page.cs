/*
 * Maps a page's custom fields and thumbnail images, each a nested object under its snake_case key.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Page
    {
        [JsonProperty("custom_fields")]
        public CustomFields CustomFields { get; set; }

        [JsonProperty("thumbnail_images")]
        public ThumbnailImages ThumbnailImages { get; set; }
    }
}
