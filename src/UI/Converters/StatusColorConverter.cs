/*
 * Colors a claim input completeness status: the alternate green theme color for Complete, and info
 * grey for every other status.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class StatusColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Unboxes value straight to ClaimInputCompletenessStatus, so the binding must supply that
        /// enum.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (ClaimInputCompletenessStatus)value == ClaimInputCompletenessStatus.Complete ? BaseTheme.AlvonexGreenalt : BaseTheme.InfoGrayTextColor;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
