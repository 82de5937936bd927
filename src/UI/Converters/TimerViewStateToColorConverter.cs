/*
 * Colors a timer view by its TimerState. The colors are looked up by key in the application
 * resources on every conversion.
 */
using Lightning.MAUI.Core.Enums;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    internal sealed class TimerViewStateToColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Initial and Paused share one resource key and Running uses another. Other states and
        /// values that are not a TimerState get Transparent. The keys must exist in
        /// Application.Current.Resources when the converter runs.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is TimerState state
            ? state switch
            {
                TimerState.Initial => Application.Current.Resources["privaliabluenav"],
                TimerState.Running => Application.Current.Resources["alvonexpurple"],
                TimerState.Paused => Application.Current.Resources["privaliabluenav"],
                _ => Colors.Transparent
            }
            : Colors.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
