using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelleRo.Converters
{
    /// <summary>
    /// The side menu's greeting: "Hello, Ann" (or "Hello" while no name is known).
    /// </summary>
    public class HelloConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            return string.IsNullOrWhiteSpace(name) ? "Hello" : $"Hello, {name}";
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
