/*
 * Maps a JSON object holding one "url" string.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Full
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
