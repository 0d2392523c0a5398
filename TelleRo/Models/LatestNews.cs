/*
 * Pairs a stored news row with its category name and a background color kept as a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelleRo.Tables;

namespace TelleRo.Models
{
    public class LatestNews
    {
        public NewsTable News { get; set; }
        public string Category { get; set; }
        public string BackgroundColor { get; set; }
    }
}
