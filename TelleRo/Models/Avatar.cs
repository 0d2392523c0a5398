/*
 * Maps a JSON object holding the "rendered" and "raw" string forms of one value.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Avatar
    {
        [JsonProperty("rendered")]
        public string Rendered { get; set; }

        [JsonProperty("raw")]
        public string Raw { get; set; }
    }
}
