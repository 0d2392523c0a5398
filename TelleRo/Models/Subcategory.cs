/*
 * Holds a subcategory's name and id, with its text and background colors.
 */
using Xamarin.Forms;

namespace TelleRo.Models
{
    public class Subcategory
    {
        public string Name { get; set; }
        public string CategoryId { get; set; }
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
