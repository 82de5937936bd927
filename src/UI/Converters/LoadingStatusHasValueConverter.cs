/*
 * Gives true when the bound value equals the converter parameter. For example, it can show a view
 * only in one loading state.
 */
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// True when the MediaLoadingStatus equals the parameter.
    /// </summary>
    public sealed class LoadingStatusHasValueConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// The parameter must have the same enum type as the value; a plain string parameter never
        /// matches. Two nulls count as equal.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => Equals(value, parameter);

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
