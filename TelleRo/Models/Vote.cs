/*
 * Pairs a post id with a vote value, both integers.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Vote
    {
        public int PostId { get; set; }

        public int Value { get; set; }
    }
}
