using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelleRo.Converters
{
    /// <summary>
    /// A date (or a nullable one) as the article pages write it, e.g. "JAN. 05, 2020"; no date gives
    /// an empty text.
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("MMM. dd, yyyy").ToUpper() : string.Empty;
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
