/*
 * Picks the localized caption for a work code type: hours, quantity or amount.
 */
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using Lightning.MAUI.Resources;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    internal sealed class WorkCodeTypeToDisplayTextConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Unboxes value directly, so the binding must supply a WorkCodeType.
            var type = (WorkCodeType)value;
            // Hours and Quantity have their own titles, and Expense maps to the amount title. Any
            // other value, such as a number cast to the enum, yields an empty string.
            var result = type switch
            {
                WorkCodeType.Hours => AppResources.HrsTitle,
                WorkCodeType.Quantity => AppResources.QtyTitle,
                WorkCodeType.Expense => AppResources.AmountTitle,
                _ => string.Empty,
            };
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
