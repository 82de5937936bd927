using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// An item number as shown in the inventory log, e.g. 3 becomes "3.".
    /// </summary>
    public sealed class FormattedItemNumberConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is int n ? $"{n}." : string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
