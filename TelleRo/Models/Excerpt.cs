/*
 * Maps a JSON object holding one "rendered" string.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Excerpt
    {
        [JsonProperty("rendered")]
        public string Rendered { get; set; }
    }
}
