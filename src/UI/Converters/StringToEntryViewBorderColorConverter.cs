/*
 * Turns an entry's error message into its border color: tomato for a non-empty string, white when
 * the message is null, empty or not a string.
 */
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class StringToEntryViewBorderColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// A message made only of spaces counts as present here and still gives the tomato border.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (value is string message) && !string.IsNullOrEmpty(message)
            ? BaseTheme.Tomato
            : Microsoft.Maui.Graphics.Colors.White;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
