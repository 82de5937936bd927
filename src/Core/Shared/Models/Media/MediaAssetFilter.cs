/*
 * Carries one nullable, overridable ClaimAssetCategoryId for filtering media assets.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Media;

public class MediaAssetFilter
{
    [JsonProperty]
    public virtual Guid? ClaimAssetCategoryId { get; set; }
}
