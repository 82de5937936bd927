/*
 * Declares the remote calls for media assets, asset categories and per-claim asset categories.
 * They cover listing, creating and replacing assets with encrypted photo bytes, metadata-only
 * updates for one or many assets, deletion, file downloads and icon retrieval.
 */
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IMediaServiceClient
{
    /// <summary>
    /// The flag defaults to true, so content inventory media is included unless the caller passes
    /// false; the second overload narrows the list by category ids.
    /// </summary>
    Task<ServiceResult<List<MediaAsset>>> GetMediaAssetsAsync(bool includeContentInventoryMedia = true);
    Task<ServiceResult<List<MediaAsset>>> GetMediaAssetsAsync(List<string> categoryIds, bool includeContentInventoryMedia = true);
    /// <summary>
    /// Takes candidate asset ids and returns the ids the service reports as invalid.
    /// </summary>
    Task<ServiceResult<IEnumerable<Guid>>> GetInvalidMediaAssetIds(IEnumerable<Guid> allIds);
    /// <summary>
    /// The thumbnail argument defaults to null, so a call may send only the main encrypted photo
    /// data.
    /// </summary>
    Task<ServiceResult<MediaAsset>> CreateMediaAsset(MediaAsset model, byte[] encryptedPhotoData, byte[] encryptedPhotoThumbData = null);
    Task<ServiceResult<MediaAsset>> UpdateMediaAssetAsync(MediaAsset model, byte[] encryptedPhotoData, byte[] encryptedPhotoThumbData = null);
    Task<ServiceResult<MediaAsset>> UpdateMediaAssetMetaDataAsync(MediaAsset model);
    /// <summary>
    /// Unlike the single-asset form, the batch metadata update returns only a bool instead of the
    /// updated assets.
    /// </summary>
    Task<ServiceResult<bool>> UpdateMediaAssetsMetaDataAsync(IEnumerable<MediaAsset> items);
    Task<ServiceResult> DeleteMediaAssetAsync(Guid id);
    Task<ServiceResult<List<AssetCategory>>> GetAssetCategories();
    Task<ServiceResult<List<ClaimAssetCategory>>> GetClaimAssetCategories(Guid claimId);
    Task<ServiceResult<ClaimAssetCategory>> UpdateClaimAssetCategory(ClaimAssetCategory model);
    Task<ServiceResult> DeleteClaimAssetCategoryAsync(Guid id);
    Task<ServiceResult<byte[]>> DownloadMediaAssetAsync(Guid claimAssetCategoryId, string filename, string type);
    /// <summary>
    /// publicUrl defaults to false; the icon comes back as raw bytes.
    /// </summary>
    Task<ServiceResult<byte[]>> RetrieveIcon(string url, bool publicUrl = false);
}
