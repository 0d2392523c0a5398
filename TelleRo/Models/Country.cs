/*
 * Maps a country's name and "alpha-2" code. ToString returns the name, so controls that display
 * objects through ToString show it.
 */
using Newtonsoft.Json;


namespace TelleRo.Models
{
    public class Country
    {
        [JsonProperty("name")]
        public string CountryName { get; set; }

        [JsonProperty("alpha-2")]
        public string CountryCode { get; set; }

        public override string ToString()
        {
            return CountryName;
        }
    }
}
