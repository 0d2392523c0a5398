/*
 * Maps profile metadata, with follow category, gender and birth date parts each read as a string
 * from its snake_case key. CustomPic has no JsonProperty and binds by its own name.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Meta
    {
        [JsonProperty("follow_category")]
        public string FollowCategory { get; set; }

        [JsonProperty("user_gender")]
        public string Gender { get; set; }

        [JsonProperty("birth_day")]
        public string BirthDay { get; set; }

        [JsonProperty("birth_month")]
        public string BirthMonth { get; set; }

        [JsonProperty("birth_year")]
        public string BirthYear { get; set; }

        public string CustomPic { get; set; }
    }
}
