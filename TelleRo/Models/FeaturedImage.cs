/*
 * Maps a JSON object whose "full" key holds one string.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class FeaturedImage
    {
        [JsonProperty("full")]
        public string full { get; set; }
    }
}
