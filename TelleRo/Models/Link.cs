/*
 * Holds one link entry. Only PostType needs JsonProperty; the other names bind to their keys by
 * name.
 */
namespace TelleRo.Models
{
    public class Link
    {
        public string Href { get; set; }

        public bool Embeddable { get; set; }

        public string Taxonomy { get; set; }

        [Newtonsoft.Json.JsonProperty("post_type")]
        public string PostType { get; set; }
    }
}
