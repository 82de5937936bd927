/*
 * Chooses the map snackbar text from AppResources by SnackbarStatus. The no-claims, new-claims,
 * compare-claims and tap-to-select statuses each have their own text.
 */
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Resources;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The map snackbar text for a MapViewModel.SnackbarStatus.
    /// </summary>
    public sealed class ClaimsToSnackbarTextConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Any status value not listed in the switch falls back to the tap-to-refresh text. Only a
        /// value that is not a SnackbarStatus at all gives an empty string.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is MapViewModel.SnackbarStatus status
                ? status switch
                {
                    MapViewModel.SnackbarStatus.NoClaims => AppResources.SnackbarNoClaims,
                    MapViewModel.SnackbarStatus.NewClaims => AppResources.SnackbarNewClaims,
                    MapViewModel.SnackbarStatus.CompareClaims => AppResources.TapForClaimDetails,
                    MapViewModel.SnackbarStatus.TapToSelect => AppResources.TapOnAPinToSelect,
                    _ => AppResources.TapToRefreshClaims
                }
                : string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
