/*
 * Categories by which claim gallery items can be filtered.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ClaimGalleryFilterType
    {
        Area,
        Cover,
        Diagram,
        Excluded
    }
}
