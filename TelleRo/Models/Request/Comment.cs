/*
 * Shapes the JSON body sent for a new comment: its text, plus the "post" and "parent" ids as
 * numbers.
 */
using Newtonsoft.Json;
namespace TelleRo.Models.Request
{
    public class Comment
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("post")]
        public long Post { get; set; }

        [JsonProperty("parent")]
        public long Parent { get; set; }
    }
}
