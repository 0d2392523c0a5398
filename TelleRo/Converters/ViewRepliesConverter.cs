using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelleRo.Converters
{
    /// <summary>
    /// A comment's reply count as the link that opens them: "View 1 Reply", "View 3 Replies".
    /// </summary>
    public class ViewRepliesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = value is int number ? number : 0;
            return count == 1 ? "View 1 Reply" : $"View {count} Replies";
        }

        /// <summary>
        /// One-way converter; edits are never written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
