/*
 * Returns true only when the bound value is MediaLoadingStatus.Error, for showing an error state.
 */
using Lightning.MAUI.Core.Services.Enums;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// True when the media failed to load.
    /// </summary>
    public sealed class LoadingErrorToBoolConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// The pattern checks the type as well as the value, so null, other enums, or an int equal
        /// to Error's number all give false.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is MediaLoadingStatus.Error;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
