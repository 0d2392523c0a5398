/*
 * Maps a JSON object holding one "rendered" string.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Content
    {
        [JsonProperty("rendered")]
        public string rendered { get; set; }
    }
}
