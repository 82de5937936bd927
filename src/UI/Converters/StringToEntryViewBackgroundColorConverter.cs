/*
 * Turns an entry's error message into its background color: ErrorBackground for a non-empty
 * string, white when the message is null, empty or not a string.
 */
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class StringToEntryViewBackgroundColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Whitespace-only text does not count as empty, so a message of spaces still shows the
        /// error background.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (value is string message) && !string.IsNullOrEmpty(message)
            ? BaseTheme.ErrorBackground
            : Microsoft.Maui.Graphics.Colors.White;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
