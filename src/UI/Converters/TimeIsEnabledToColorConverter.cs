/*
 * Colors a time control by its enabled flag. Only a boxed true gets green; false, null and
 * non-bool values all get info grey.
 */
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class TimeIsEnabledToColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is bool status && status ? BaseTheme.AlvonexGreen : BaseTheme.InfoGrayTextColor;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
