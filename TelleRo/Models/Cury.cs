/*
 * Holds a link name, an href string and a templated flag.
 */
namespace TelleRo.Models
{
    public class Cury
    {
        public string Name { get; set; }

        public string Href { get; set; }

        public bool Templated { get; set; }
    }
}
