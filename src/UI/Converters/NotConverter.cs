using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    // Implements IValueConverter for data binding to a control's property that accepts a
    // bool value.
    public class NotConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Values that are not bool, including null, pass through unchanged instead of failing.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }

            return value;
        }

        /// <summary>
        /// Also inverts, so a two-way binding round-trips: true becomes false and back to true.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return !b;
            }

            return value;
        }
    }
}
