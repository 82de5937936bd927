/*
 * Two asset categories count as equal only when Id, Name and Status all match, so hash-based
 * collections keep one entry per such triple.
 */
using System.Collections.Generic;
using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.MAUI.Core.Infrastructure;

public class AreaComparer : IEqualityComparer<ClaimAssetCategory>
{
    public bool Equals(ClaimAssetCategory x, ClaimAssetCategory y)
    {
        if (x.Id == y.Id && x.Name == y.Name && x.Status == y.Status)
        {
            return true;
        }

        return false;
    }

    public int GetHashCode(ClaimAssetCategory obj)
    {
        // The hash is the sum of the three member hashes, so categories that are equal by Equals
        // always hash the same. A null Status adds 0.
        return obj.Id.GetHashCode() + obj.Name.GetHashCode() + (obj.Status != null ? obj.Status.GetHashCode() : 0);
    }
}
