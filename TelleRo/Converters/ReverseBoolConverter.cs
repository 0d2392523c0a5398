using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelleRo.Converters
{
    /// <summary>
    /// The opposite of a bool, e.g. a list visible while its page is not empty.
    /// </summary>
    public class ReverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
