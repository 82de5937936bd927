using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Shared.Interfaces;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Media;

/// <summary>
/// Local stored media asset. Each new instance gets a fresh Guid. Status holds the change still to
/// be sent to the server; it is stored but not serialized.
/// </summary>
public sealed class MediaAsset : Shared.Models.Media.MediaAsset, IMediaModel<Guid>
{
    private ClaimAssetCategory _claimAssetCategory;

    public MediaAsset()
    {
        Id = Guid.NewGuid();
    }

    public MediaAsset(MediaMetaStatus status) : this()
    {
        Status = status;
    }

    /// <summary>
    /// Copies every value of other, so the copy can be edited without touching it.
    /// </summary>
    public MediaAsset(MediaAsset other)
    {
        Id = other.Id;
        ClaimAssetCategoryId = other.ClaimAssetCategoryId;
        FileName = other.FileName;
        Name = other.Name;
        Size = other.Size;
        Type = other.Type;
        Timestamp = other.Timestamp;
        Latitude = other.Latitude;
        Longitude = other.Longitude;
        Description = other.Description;
        Order = other.Order;
        Url = other.Url;
        PhotoType = other.PhotoType;
        ThumbnailFilename = other.ThumbnailFilename;
        AdjusterAlias = other.AdjusterAlias;
        Status = other.Status;
    }

    [PrimaryKey]
    public override Guid Id { get; set; }

    [JsonIgnore]
    public MediaMetaStatus Status { get; set; }

    /// <summary>
    /// The category the asset is in; setting it moves the asset to that category. Until one is set
    /// it reads as a category that carries only ClaimAssetCategoryId.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public ClaimAssetCategory ClaimAssetCategory
    {
        get => _claimAssetCategory?.Id == ClaimAssetCategoryId ? _claimAssetCategory : new ClaimAssetCategory { Id = ClaimAssetCategoryId };
        set
        {
            _claimAssetCategory = value;
            ClaimAssetCategoryId = value.Id;
        }
    }

    /// <summary>
    /// Sets status unless a change is still pending (any status but None and Synced); a pending
    /// change is kept until ResetStatus clears it. Returns whether status is now set.
    /// </summary>
    public bool TrySetStatus(MediaMetaStatus status)
    {
        if (Status != status && Status is not (MediaMetaStatus.None or MediaMetaStatus.Synced))
        {
            return false;
        }

        Status = status;
        return true;
    }

    /// <summary>
    /// Clears the pending change.
    /// </summary>
    public void ResetStatus()
    {
        Status = MediaMetaStatus.None;
    }
}
