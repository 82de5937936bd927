using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Resources.Styles;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// New claims show on green; every other snackbar state on the dark grey bar.
    /// </summary>
    public sealed class ClaimsToSnackbarColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is MapViewModel.SnackbarStatus.NewClaims
                ? BaseTheme.AlvonexGreen
                : Color.FromArgb("#4D4D4D");

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
