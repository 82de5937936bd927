/*
 * Gives the localized label for a claim input completeness status.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Resources;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class StatusTextConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// InProgress and Complete have their own texts. Any other status maps to an empty string,
        /// which leaves the label blank. The value is cast directly, so it must be a
        /// ClaimInputCompletenessStatus.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => ((ClaimInputCompletenessStatus)value) switch
            {
                ClaimInputCompletenessStatus.InProgress => AppResources.InProgressText,
                ClaimInputCompletenessStatus.Complete => AppResources.CompleteText,
                _ => string.Empty,
            };

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
