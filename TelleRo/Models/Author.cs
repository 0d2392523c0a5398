/*
 * Holds a user profile read from JSON, with each property bound to its snake_case key by
 * JsonProperty. Renaming a C# property leaves the mapping intact, but changing a key string breaks
 * it. Nested avatar sizes come from AvatarUrls and related links from Links. Gender, email,
 * picture and the three birth date parts each arrive as separate strings.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Author
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("meta")]
        public object[] Meta { get; set; }

        [JsonProperty("avatar_urls")]
        public AvatarUrls AvatarUrls { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("_links")]
        public Links Links { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Nullable, so a missing or null "id" in the JSON leaves it null instead of 0.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("follow_category")]
        public string FollowCategory { get; set; }

        [JsonProperty("user_gender")]
        public string Gender { get; set; }

        [JsonProperty("user_email")]
        public string Email { get; set; }

        /// <summary>
        /// Day, month and year stay as three separate strings; nothing here combines them into a
        /// date or checks them.
        /// </summary>
        [JsonProperty("birth_day")]
        public string BirthDay { get; set; }

        [JsonProperty("birth_month")]
        public string BirthMonth { get; set; }

        [JsonProperty("birth_year")]
        public string BirthYear { get; set; }

        [JsonProperty("custom_pic")]
        public string CustomPic { get; set; }
    }
}
