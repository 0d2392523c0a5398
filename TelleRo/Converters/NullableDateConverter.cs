using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelleRo.Converters
{
    /// <summary>
    /// A birthday in an entry as day, month and year ("05/01/1990"); no date leaves the entry empty
    /// so its placeholder shows.
    /// </summary>
    public class NullableDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// One-way converter; the date is picked in a dialog, not typed.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
