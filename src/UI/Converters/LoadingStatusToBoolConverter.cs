/*
 * Turns a MediaLoadingStatus into a bool that is true for NotLoaded. An optional bool parameter
 * inverts the result.
 */
using Lightning.MAUI.Core.Services.Enums;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class LoadingStatusToBoolConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter,
            CultureInfo culture)
        {
            var reverse = false;

            // Only a real bool parameter counts. A parameter written as plain text in markup is a
            // string and leaves reverse false.
            if (parameter is bool p)
                reverse = p;

            if (value is MediaLoadingStatus v)
                return !reverse
                    ? v == MediaLoadingStatus.NotLoaded
                    : v != MediaLoadingStatus.NotLoaded;

            // Input that is not a status, including null, yields false normally and true when
            // reversed.
            return reverse;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
