/*
 * Reads the "guid" object as Avatar and the "author" number as Id.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class UploadPictureResponse
    {
        [JsonProperty("guid")]
        public Avatar Avatar { get; set; }

        [JsonProperty("author")]
        public int Id { get; set; }
    }
}
