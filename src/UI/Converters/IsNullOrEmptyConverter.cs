/*
 * Negates the result of NotNullOrEmptyConverter, creating a new instance of it on each call and
 * passing every argument through unchanged.
 */
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The inverse of NotNullOrEmptyConverter.
    /// </summary>
    public sealed class IsNullOrEmptyConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// The unboxing cast throws InvalidCastException if that converter ever returns something
        /// other than a bool.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !(bool)new NotNullOrEmptyConverter().Convert(value, targetType, parameter, culture);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
