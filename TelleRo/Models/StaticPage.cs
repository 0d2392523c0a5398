/*
 * Wraps the "page" object. Page is a public field, which Json.NET fills the same way as a
 * property.
 */
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class StaticPage
    {
        [JsonProperty("page")]
        public Page Page;
    }
}
