using System.IO;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// Image bytes (a thumbnail) to an image source; null or empty gives no image.
    /// </summary>
    public sealed class BytesToImageConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is byte[] bytes && bytes.Length > 0
                ? ImageSource.FromStream(() => new MemoryStream(bytes))
                : null;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
