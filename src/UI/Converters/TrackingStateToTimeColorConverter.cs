/*
 * Colours the tracked time text by TimerState: BaseTheme.AlvonexGreen while Running, and
 * BaseTheme.InfoGrayTextColor for any other state, for null, or for an unrelated value.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The time text colour: green while the timer runs, grey otherwise.
    /// </summary>
    public sealed class TrackingStateToTimeColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// This uses the same Running test as TimerViewStateToIconConverter, so the icon and the
        /// time colour change together on the same state value.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is TimerState.Running ? BaseTheme.AlvonexGreen : BaseTheme.InfoGrayTextColor;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
