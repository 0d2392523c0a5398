/*
 * Maps the "full" entry, whose Url holds the image address.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class ThumbnailImages
    {
        [JsonProperty("full")]
        public Full Full { get; set; }
    }
}
