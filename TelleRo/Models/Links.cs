/*
 * Groups a resource's related links by relation, with each relation held as a list of Link
 * entries. Keys containing colons or hyphens, such as "wp:term" and "version-history", can't be C#
 * names, so JsonProperty maps them. The plain ones bind by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class Links
    {
        public List<Link> Self { get; set; }

        public List<Link> Collection { get; set; }

        public List<Link> About { get; set; }

        public List<Link> Author { get; set; }

        public List<Link> Replies { get; set; }
        
        [JsonProperty("up")]
        public List<Link> Up { get; set; }

        [JsonProperty("version-history")]
        public List<Link> VersionHistory { get; set; }

        [JsonProperty("wp:featuredmedia")]
        public List<Link> WpFeaturedMedia { get; set; }

        [JsonProperty("wp:attachment")]
        public List<Link> WpAttachment { get; set; }

        [JsonProperty("wp:term")]
        public List<Link> WpTerm { get; set; }

        public List<Cury> Curies { get; set; }
    }
}
