/*
 * Maps an object keyed by the sizes "24", "48" and "96" to image URL strings. Numeric keys can't
 * be C# names, so those properties take the prefix "The".
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class AvatarUrls
    {
        [JsonProperty("48")]
        public string The48 { get; set; }

        [JsonProperty("24")]
        public string The24 { get; set; }

        [JsonProperty("96")]
        public string The96 { get; set; }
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

        /// <summary>
        /// Has no JsonProperty, so Json.NET matches it by its own name, case-insensitively by
        /// default.
        /// </summary>
        public string CustomPic { get; set; }
    }
}
