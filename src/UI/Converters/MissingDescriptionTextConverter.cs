/*
 * Shows a media asset's own Description when HasValidDescription accepts it, and the localized
 * InvalidPhotoDescription text otherwise.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Resources;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    public sealed class MissingDescriptionTextConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// Expects value to be a MediaAsset. It is cast directly, once for the check and once to
        /// read Description.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => ((MediaAsset)value).HasValidDescription() ? ((MediaAsset)value).Description : AppResources.InvalidPhotoDescription;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
