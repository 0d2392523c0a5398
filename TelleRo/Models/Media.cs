/*
 * Holds image URLs at four sizes. Source always returns Full, so a view bound to Source follows
 * Full and gets null when Full is null.
 */
using TelleRo.Helpers;
using Xamarin.Forms;

namespace TelleRo.Models
{
    public class Media
    {
        public string Thumbnail { get; set; }

        public string Medium { get; set; }

        public string Large { get; set; }

        public string Full { get; set; }
        
        public string Source => Full;                                     
    }
}
