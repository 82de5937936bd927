/*
 * Wraps a claim asset category, showing its name as text, or an empty string when the category or
 * name is null.
 */
namespace Lightning.MAUI.Core.ViewModels.Gallery;

public sealed class ClaimAssetCategoryViewModel
{
    public Services.Models.Media.ClaimAssetCategory ClaimAssetCategory { get; set; }
    public override string ToString()
    {
        return ClaimAssetCategory?.Name ?? string.Empty;
    }
}
