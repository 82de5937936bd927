/*
 * Picks an indicator icon name from the PhotoType flags of a media asset, for marking special
 * photos in a gallery.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models.Media;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The icon of a photo's gallery type (cover, diagram, excluded); none for a plain photo.
    /// </summary>
    public sealed class MediaAssetToIndicatorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// The checks run in order, so a PhotoType with both Cover and Diagram set shows "cover". A
        /// non-MediaAsset value, a null PhotoType or no matching flag gives null, which means no
        /// icon.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => (value as MediaAsset)?.PhotoType switch
            {
                { } t when t.HasFlag(PhotoType.Cover) => "cover",
                { } t when t.HasFlag(PhotoType.Diagram) => "diagram",
                { } t when t.HasFlag(PhotoType.Excluded) => "excluded",
                _ => null
            };

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
