/*
 * Declares the media service for a claim. It holds lists of assets, categories and claim asset
 * categories, a map from Guid keys to asset lists, and a selected category and cover asset. Its
 * operations add photos, edit categories, sync with the remote, cache downloaded bytes and load
 * thumbnails. It extends IResettable and raises events when a photo is taken or an asset is
 * updated.
 */
using CommunityToolkit.Maui.Storage;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services;
public interface IMediaService : IResettable
{
    event EventHandler PhotoTaken;
    event EventHandler<MediaAssetUpdateEventArgs> MediaAssetUpdated;

    Guid DefaultClaimAssetCategoryId { get; }

    IList<MediaAsset> MediaAssets { get; }
    IList<AssetCategory> AssetCategories { get; }
    IList<ClaimAssetCategory> ClaimAssetCategoriesForCurrentClaim { get; }
    IDictionary<Guid, IList<MediaAsset>> ClaimCategoryMediaAssetMap { get; }
    MediaAsset GetMediaAssetById(Guid id);
    bool IsAnyMediaAsset { get; }
    bool AllMediaAssetsHaveCaptions { get; }
    ClaimAssetCategory SelectedCategory { get; }
    MediaAsset CoverMediaAsset { get; set; }


    /// <summary>
    /// refreshCategory defaults to false.
    /// </summary>
    Task Initialize(Guid claimId, bool refreshCategory = false);
    /// <summary>
    /// Takes unencrypted bytes plus coordinates; localOnly and shouldReturnMediaAssetIfOffline
    /// default to false, and photoType defaults to null.
    /// </summary>
    Task<ServiceResult<MediaAsset>> AddPhoto(byte[] unencryptedMediaData, double latitude, double longitude, bool localOnly = false, bool shouldReturnMediaAssetIfOffline = false, PhotoType? photoType = null);
    /// <summary>
    /// Both arguments are optional and default to null.
    /// </summary>
    Task<ClaimAssetCategory> AddClaimsAssetCategory(Guid? assetCategoryId = null, string name = null);
    /// <summary>
    /// SelectCategory has an async overload that takes an id and a synchronous one that takes the
    /// category object.
    /// </summary>
    Task SelectCategory(Guid categoryId);
    void SelectCategory(ClaimAssetCategory category);
    /// <summary>
    /// dataChanged and refreshUI both default to false.
    /// </summary>
    Task UpdateMediaAssetAsync(MediaAsset item, bool dataChanged = false, bool refreshUI = false);
    Task UpdateMediaAssetsAsync(IList<MediaAsset> items);
    Task ClearAllMediaAssets(bool localOnly = false);
    Task DeleteMediaAsset(MediaAsset item, bool localOnly = false);
    Task DeleteMediaAssets(IReadOnlyCollection<MediaAsset> mediaAssets, bool localOnly = false);
    Task RenameClaimAssetCategory(Guid claimAssetCategoryId, string newName);
    Task DeleteClaimAssetCategory(Guid claimAssetCategoryId);
    Task<ClaimAssetCategory> GetClaimAssetCategoryByIdAsync(Guid claimAssetCategoryId);
    /// <summary>
    /// cacheDays defaults to 10 and publicUrl to false.
    /// </summary>
    Task<byte[]> RetrieveCachedBytes(string url, bool publicUrl = false, int cacheDays = 10);
    Task<ServiceResult> SyncWithRemote();
    Task<ServiceResult> PrepareMediaAssetsToForceSync();
    /// <summary>
    /// storeCompletionTask is optional and defaults to null; the method returns a bool.
    /// </summary>
    Task<bool> SaveLargePhoto(Guid claimAssetCategoryId, string filename, string type, Func<Task> storeCompletionTask = null);
    int GetNextNameCounterForCategory(Guid claimAssetCategoryId);
    Task GetThumbnailForMediaAsset(MediaAsset item);
    /// <summary>
    /// items defaults to null, the default for an IEnumerable reference.
    /// </summary>
    Task GetThumbnails(IEnumerable<MediaAsset> items = default);
    byte[] GetDecryptedFileData(string fileName);
}
