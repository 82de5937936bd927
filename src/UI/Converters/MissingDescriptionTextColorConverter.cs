/*
 * Picks a label color for a media asset: light blue-grey when HasValidDescription accepts its
 * description, tomato otherwise.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Resources.Styles;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class MissingDescriptionTextColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Casts value straight to MediaAsset, so the binding must supply one.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => ((MediaAsset)value).HasValidDescription() ? BaseTheme.LightBlueGrey : BaseTheme.Tomato;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
