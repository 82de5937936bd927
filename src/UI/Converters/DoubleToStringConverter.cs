using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// A number to its text and back; text that is no number gives 0.
    /// </summary>
    public sealed class DoubleToStringConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is double d ? d.ToString(culture) : value?.ToString() ?? string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return double.TryParse(value as string, NumberStyles.Float, culture, out var d) ? d : 0d;
        }
    }
}
