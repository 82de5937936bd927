/*
 * Formats a work code for an activity list with the AppResources.ActivityListFormat string,
 * passing Code and then Description as its arguments.
 */
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Resources;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class TneActivityCodeDisplayConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WorkCode workCode)
            {
                // Formatting happens only when the binding target is a string. Any other target
                // type, or a value that is not a WorkCode, gets an empty string.
                return targetType == typeof(string) ? string.Format(AppResources.ActivityListFormat, workCode.Code, workCode.Description) : string.Empty;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
