/*
 * Gallery entries are either media or headers; Media is the default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ClaimGalleryItemType
    {
        Media,
        Header
    }
}
