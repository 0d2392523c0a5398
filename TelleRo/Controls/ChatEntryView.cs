/*
 * BoxView subclass with no members or behavior of its own.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ChatEntryView: BoxView
    {
        public ChatEntryView()
        {
        }
    }
}
