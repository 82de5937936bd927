/*
 * Claim-level asset category stored in SQLite under a Guid primary key; NameCounter and Status
 * stay on the local model, since JSON skips both.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Interfaces;
using Newtonsoft.Json;
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Media;

public sealed class ClaimAssetCategory : Shared.Models.Media.ClaimAssetCategory, IMediaModel<Guid>
{
    public ClaimAssetCategory()
    {
        Id = Guid.NewGuid();
    }

    [JsonIgnore]
    public int NameCounter { get; set; }

    [JsonIgnore]
    public ClaimAssetCategoryStatus? Status { get; set; }

    [PrimaryKey]
    public override Guid Id { get; set; }

    /// <summary>
    /// Two instances are the same category when their Ids match.
    /// </summary>
    public override bool Equals(object obj) => obj is ClaimAssetCategory other && other.Id == Id;

    /// <summary>
    /// Hashes the Id alone to match Equals, so changing Id while the instance is in a hash set or
    /// is a dictionary key makes it unreachable there.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();
}
