/*
 * Reports whether a bound value has content: a non-empty string, a collection with at least one
 * item, or any other non-null value.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class NotNullOrEmptyConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string s)
                return !string.IsNullOrEmpty(s);
            // Only non-generic ICollection has its items counted. A plain IEnumerable, such as a
            // deferred query, falls through and is true whenever it is non-null.
            if (value is ICollection c)
                return c.Count > 0;

            return value != null;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
