/*
 * Treats two gallery media asset models as equal when their MediaAsset Ids match, ignoring every
 * other property. Two wrappers of one asset therefore collapse to one entry in hash sets.
 */
using System.Collections.Generic;
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.Core.Infrastructure;

public class MediaAssetModelComparer : IEqualityComparer<ClaimGalleryMediaAssetModel>
{
    public bool Equals(ClaimGalleryMediaAssetModel x, ClaimGalleryMediaAssetModel y)
    {
        return x.MediaAsset.Id == y.MediaAsset.Id;
    }

    public int GetHashCode(ClaimGalleryMediaAssetModel obj)
    {
        // Hash uses the asset Id only, matching Equals.
        return obj.MediaAsset.Id.GetHashCode();
    }
}
