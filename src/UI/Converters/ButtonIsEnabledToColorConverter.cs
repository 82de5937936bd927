/*
 * Maps a bound flag to a button colour. Only a boxed true gives the fixed hex colour; false, null
 * or any non-bool value gives BaseTheme.LightBlueGrey.
 */
using Microsoft.Maui.Graphics;
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// Blue for an enabled (connected) button, grey otherwise.
    /// </summary>
    public sealed class ButtonIsEnabledToColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? Color.FromArgb("#008FC8") : BaseTheme.LightBlueGrey;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The converter is one-way only, so a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
