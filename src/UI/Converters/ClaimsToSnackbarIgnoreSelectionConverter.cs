using Lightning.MAUI.Core.ViewModels;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// True (taps pass through) while the snackbar only gives a hint; the refresh, new and no-claims states take the tap that refreshes.
    /// </summary>
    public sealed class ClaimsToSnackbarIgnoreSelectionConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is MapViewModel.SnackbarStatus.CompareClaims or MapViewModel.SnackbarStatus.TapToSelect;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
