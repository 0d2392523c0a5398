/*
 * Maps a JSON object holding a single "href" string.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Collection
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
