/*
 * Maps a report status string to a text color through the ToTextColor extension. Any non-string
 * value, null included, gets Transparent, and ConvertBack returns its input unchanged.
 */
using Lightning.MAUI.UI.Extensions;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class ReportStatusToTextColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is string status ? status.ToTextColor() : Microsoft.Maui.Graphics.Colors.Transparent;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value;
    }
}
