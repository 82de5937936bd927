using Lightning.MAUI.Core.Shared.Models.Media;

namespace Lightning.MAUI.Core.Extensions;

/// <summary>
/// Validity checks of a media asset's name, description and file type.
/// </summary>
public static class MediaAssetExtention
{
    /// <summary>
    /// Symbols a file name may not hold.
    /// </summary>
    public const string InvalidNameSymbols = "\\/:*?\"<>|";

    private static readonly string[] DisplayableTypes = ["jpg", "jpeg", "png", "gif", "bmp", "heic"];

    /// <summary>
    /// A name must not be empty nor hold any of InvalidNameSymbols.
    /// </summary>
    public static bool HasValidName(this MediaAsset mediaAsset)
    {
        return !string.IsNullOrEmpty(mediaAsset.Name) && mediaAsset.Name.IndexOfAny(InvalidNameSymbols.ToCharArray()) < 0;
    }

    /// <summary>
    /// A photo needs a caption that is not blank.
    /// </summary>
    public static bool HasValidDescription(this MediaAsset mediaAsset)
    {
        return !string.IsNullOrWhiteSpace(mediaAsset.Description);
    }

    /// <summary>
    /// Images are displayable; an asset without a type is taken as an image.
    /// </summary>
    public static bool IsOfDisplayableType(this MediaAsset mediaAsset)
    {
        return string.IsNullOrEmpty(mediaAsset.Type) || DisplayableTypes.Contains(mediaAsset.Type.TrimStart('.').ToLowerInvariant());
    }
}
