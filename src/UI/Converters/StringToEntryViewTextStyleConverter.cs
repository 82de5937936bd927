/*
 * Chooses the title style of an entry view: the error style while its message is a non-empty
 * string, the normal title style otherwise.
 */
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class StringToEntryViewTextStyleConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Null, an empty string and non-string values all fall back to ExtendedEntryViewTitle.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (value is string message) && !string.IsNullOrEmpty(message)
            ? MainStyles.ExtendedEntryViewTitleError
            : MainStyles.ExtendedEntryViewTitle;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
