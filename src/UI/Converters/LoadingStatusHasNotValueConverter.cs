/*
 * Gives true when the bound value differs from the converter parameter, which makes it the
 * opposite of LoadingStatusHasValueConverter.
 */
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// True when the MediaLoadingStatus differs from the parameter.
    /// </summary>
    public sealed class LoadingStatusHasNotValueConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// object.Equals compares both type and value, so a parameter given as a plain string never
        /// equals an enum value. Two nulls count as equal, which gives false.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => !Equals(value, parameter);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
