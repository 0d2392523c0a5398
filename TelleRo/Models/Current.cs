/*
 * Holds a source, a text and a date, all as strings.
 */
namespace TelleRo.Models
{
    public class Current
    {
        public string Source { get; set; }

        public string Text { get; set; }

        public string Date { get; set; }
    }
}
