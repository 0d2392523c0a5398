/*
 * Maps two custom fields that arrive as JSON arrays of strings, so each value is read from a list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelleRo.Models
{
    public class CustomFields
    {
        [JsonProperty("app_content")]
        public List<string> AppContent { get; set; }

        [JsonProperty("donate_page_link")]
        public List<string> DonatePageLink { get; set; }
    }
}
