/*
 * Turns a gallery filter type into the icon name and title shown for it. Only Area uses the
 * optional argument, and it falls back to a fixed text when that argument is null.
 */
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Resources;
using FilterType = Lightning.MAUI.Core.Enums.ClaimGalleryFilterType;

namespace Lightning.MAUI.Core.Extensions;
public static class ClaimGalleryFilterTypeExtension
{
    /// <summary>
    /// An unlisted filter type yields an empty icon name, and iconUrl is ignored unless the type is
    /// Area.
    /// </summary>
    public static string ToFilterIconName(this FilterType filterType, string iconUrl = null)
    {
        return filterType switch
        {
            FilterType.Cover => "cover",
            FilterType.Diagram => "diagram",
            FilterType.Excluded => "excluded",
            FilterType.Area => iconUrl ?? "uncatalogued",
            _ => ""
        };
    }

    /// <summary>
    /// For Area, a null category or a category with a null Name gives the literal title Unknown.
    /// </summary>
    public static string ToFilterTitle(this FilterType filterType, ClaimAssetCategory area = null)
    {
        return filterType switch
        {
            FilterType.Cover => AppResources.ClaimGalleryFilterCover,
            FilterType.Diagram => AppResources.ClaimGalleryFilterDiagram,
            FilterType.Excluded => AppResources.ClaimGalleryFilterExcluded,
            FilterType.Area => area?.Name ?? "Unknown",
            _ => ""
        };
    }
}
