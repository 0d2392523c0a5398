/*
 * Maps a vote reply: "id" and "post" as long ids, and "karma" as an int.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class VoteResponse
    {
        [JsonProperty("id")]
        public long VoteId { get; set; }

        [JsonProperty("post")]
        public long PostId { get; set; }

        [JsonProperty("karma")]
        public int Karma { get; set; }
    }
}
