/*
 * Chooses the timer icon name from a TimerState. Running gives "time", and every other state or
 * value gives "clock".
 */
using Lightning.MAUI.Core.Enums;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The timer icon: running or stopped.
    /// </summary>
    public sealed class TimerViewStateToIconConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Null and any value that is not a TimerState also fall through to "clock".
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is TimerState.Running ? "time" : "clock";

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
