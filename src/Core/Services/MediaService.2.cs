using System.Runtime.CompilerServices;
using System.Text.Json;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Input;
using FFImageLoading;
using FFImageLoading.Maui;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Messages;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    public int GetNextNameCounterForCategory(Guid claimAssetCategoryId)
    {
        // Starts at -1 so an empty or missing category yields 0. Otherwise the result is the
        // highest Order among displayable items plus one, e.g. orders 0, 3, 5 give 6.
        var newName = -1;

        if (!ClaimCategoryMediaAssetMap.TryGetValue(claimAssetCategoryId, out var items) || items == null)
            return newName + 1;

        var displayableItemsInCateg = items.Where(ma => ma.IsOfDisplayableType());

        // Order alone decides the maximum; non-displayable items never raise the counter.
        if (displayableItemsInCateg.Any()) newName = displayableItemsInCateg.OrderBy(x => x.Order).LastOrDefault().Order;

        return newName + 1;
    }

    public async Task UpdateMediaAssetsAsync(IList<MediaAsset> items)
    {
        // Items are saved as Updated before the upload, so an offline or failed upload leaves them
        // marked for a later retry.
        items.ForEach(x => x.TrySetStatus(MediaMetaStatus.Updated));
        await _MediaAssetRepository.InsertOrReplaceAllAsync(items);

        if (!_AppService.Connected)
        {
            _Log.LogDebug($"UpdateMediaAssetsAsync {items?.Count} result status: {ServiceResultStatus.Offline} => no connection");
            return;
        }

        var result = await _MediaServiceClient.UpdateMediaAssetsMetaDataAsync(items);
        // The status is reset only when the server reports success and returns a true payload;
        // otherwise the Updated mark persists.
        if (result.Status == ServiceResultStatus.Success && result.Payload)
        {
            items.ForEach(x => x.ResetStatus());
            await _MediaAssetRepository.InsertOrReplaceAllAsync(items);
        }
    }

    public async Task ClearAllMediaAssets(bool localOnly = false)
    {
        _Log.LogDebug(nameof(DeleteMediaAssets));
        foreach (var item in MediaAssets)
        {
            await DeleteMediaAsset(item, localOnly);
        }
    }


    public async Task DeleteMediaAsset(MediaAsset item, bool localOnly = false)
    {
        _Log.LogDebug($"DeleteMediaAsset {item} status: {item.Status}");

        var result = new ServiceResult { Status = ServiceResultStatus.Error };
        // The cover flag is cleared only when this item is the current cover, so a stale Cover
        // flag on another item is left as is.
        if (item.PhotoType.HasFlag(PhotoType.Cover))
            if (item.Id == CoverMediaAsset?.Id)
            {
                CoverMediaAsset = null;
                item.PhotoType ^= PhotoType.Cover;
            }

        // The item is taken out of the in-memory category map before the server call, so the UI
        // drops it whatever the outcome.
        if (ClaimCategoryMediaAssetMap.ContainsKey(item.ClaimAssetCategoryId))
        {
            var localItem = ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.FirstOrDefault(x => x.Id == item.Id);
            if (localItem != null) ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.Remove(localItem);
        }

        if (!localOnly)
        {
            if (_AppService.Connected)
                result = await _MediaServiceClient.DeleteMediaAssetAsync(item.Id);
            else
                result.Status = ServiceResultStatus.Offline;
        }

        _Log.LogDebug($"DeleteMediaAsset {item} result status: {result?.Status}");
        // Success and Error both remove the item locally, so a server-side failure still drops it
        // from the database and disk. Only Offline, or any other status, keeps a Deleted record
        // for later sync. With localOnly the result stays Error, so the item is removed locally.
        if (result.Status is ServiceResultStatus.Success or ServiceResultStatus.Error)
        {
            item.ResetStatus();
            await _MediaAssetRepository.DeleteAsync(item);
            await Task.Run(() => { _LocalStorageService.Delete(item.ThumbnailFilename); });
            await Task.Run(() => { _LocalStorageService.Delete(item.FileName); });

            if (ClaimCategoryMediaAssetMap.ContainsKey(item.ClaimAssetCategoryId))
            {
                var localItem = ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.FirstOrDefault(x => x.Id == item.Id);
                if (localItem != null) ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.Remove(localItem);
            }
        }
        else
        {
            // Items still New were never uploaded, so there is nothing to delete on the server and
            // the row is dropped. Other items are kept as Deleted with an empty category so they
            // leave every category view but remain queued.
            if (item.Status != MediaMetaStatus.New)
            {
                item.ResetStatus();
                item.TrySetStatus(MediaMetaStatus.Deleted);
                item.ClaimAssetCategoryId = Guid.Empty;
                await _MediaAssetRepository.SaveAsync(item);
            }
            else
            {
                await _MediaAssetRepository.DeleteAsync(item);
            }

            await Task.Run(() => { _LocalStorageService.Delete(item.ThumbnailFilename); });
            await Task.Run(() => { _LocalStorageService.Delete(item.FileName); });
        }
    }

    public async Task DeleteMediaAssets(IReadOnlyCollection<MediaAsset> mediaAssets, bool localOnly = false)
    {
        _Log.LogDebug($"{nameof(DeleteMediaAssets)}: {mediaAssets.Count} media asset(s).");
        Console.WriteLine($"CUSTOM LOG: DELETING MEDIA ASSETS {mediaAssets.Count}");

        if (!mediaAssets.Any())
            return;

        var resultList = new List<KeyValuePair<Guid, ServiceResult>>();

        foreach (var mediaAsset in mediaAssets)
        {
            if (mediaAsset.PhotoType.HasFlag(PhotoType.Cover))
                if (mediaAsset.Id == CoverMediaAsset?.Id)
                {
                    CoverMediaAsset = null;
                    mediaAsset.PhotoType ^= PhotoType.Cover;
                }

            if (ClaimCategoryMediaAssetMap.ContainsKey(mediaAsset.ClaimAssetCategoryId))
            {
                var localItem = ClaimCategoryMediaAssetMap[mediaAsset.ClaimAssetCategoryId]?.FirstOrDefault(ma => ma.Id == mediaAsset.Id);
                if (localItem != null) ClaimCategoryMediaAssetMap[mediaAsset.ClaimAssetCategoryId]?.Remove(localItem);
            }
        }

        // When localOnly is true the result list stays empty, so only the map and cover removal
        // above take effect.
        if (!localOnly)
        {
            if (_AppService.Connected)
            {
                // All server deletes run at once; results are matched back to assets by Id, so
                // duplicate Ids resolve to the first matching asset.
                var tasks = mediaAssets.Select(async ma =>
                {
                    var result = await _MediaServiceClient.DeleteMediaAssetAsync(ma.Id);
                    return new KeyValuePair<Guid, ServiceResult>(ma.Id, result);
                }).ToList();

                var result = await Task.WhenAll(tasks);
                resultList = result.ToList();
            }
            else
            {
                resultList = mediaAssets.Select(ma => new KeyValuePair<Guid, ServiceResult>(ma.Id, ServiceResult.Offline()))
                    .ToList();
            }
        }

        foreach (var result in resultList)
        {
            _Log.LogDebug($"{nameof(DeleteMediaAssets)}: {result.Key} result status: {result.Value.Status}");
            var mediaAsset = mediaAssets.FirstOrDefault(ma => ma.Id == result.Key);
            if (mediaAsset != null)
            {
                // Unlike DeleteMediaAsset, an Error result here goes to the keep-as-Deleted
                // branch. With localOnly the result list is empty, so this loop never runs and
                // nothing is deleted from storage.
                if (result.Value.Status == ServiceResultStatus.Success || localOnly)
                {
                    mediaAsset.ResetStatus();
                    await _MediaAssetRepository.DeleteAsync(mediaAsset);
                    await Task.Run(() => { _LocalStorageService.Delete(mediaAsset.ThumbnailFilename); });
                    await Task.Run(() => { _LocalStorageService.Delete(mediaAsset.FileName); });

                    if (ClaimCategoryMediaAssetMap.ContainsKey(mediaAsset.ClaimAssetCategoryId))
                    {
                        var localItem = ClaimCategoryMediaAssetMap[mediaAsset.ClaimAssetCategoryId]?.FirstOrDefault(x => x.Id == mediaAsset.Id);
                        if (localItem != null) ClaimCategoryMediaAssetMap[mediaAsset.ClaimAssetCategoryId]?.Remove(localItem);
                    }
                }
                else
                {
                    if (mediaAsset.Status != MediaMetaStatus.New)
                    {
                        mediaAsset.ResetStatus();
                        mediaAsset.TrySetStatus(MediaMetaStatus.Deleted);
                        mediaAsset.ClaimAssetCategoryId = Guid.Empty;
                        await _MediaAssetRepository.SaveAsync(mediaAsset);
                    }
                    else
                    {
                        await _MediaAssetRepository.DeleteAsync(mediaAsset);
                    }

                    await Task.Run(() => { _LocalStorageService.Delete(mediaAsset.ThumbnailFilename); });
                    await Task.Run(() => { _LocalStorageService.Delete(mediaAsset.FileName); });
                }
            }
        }
    }

    public async Task RenameClaimAssetCategory(Guid claimAssetCategoryId, string newName)
    {
        var claimAssetCategory = await _ClaimAssetCategoryRepository
            .FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId)
            .ConfigureAwait(false);

        if (claimAssetCategory != null)
        {
            claimAssetCategory.Name = newName;
            // Marking the category New makes the rename go out through the same path as a freshly
            // created category.
            claimAssetCategory.Status = ClaimAssetCategoryStatus.New;

            await _ClaimAssetCategoryRepository.SaveAsync(claimAssetCategory);
        }
    }

    public async Task DeleteClaimAssetCategory(Guid claimAssetCategoryId)
    {
        var categoryToDelete = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId);

        var claimAssetCategoryToDelete = categoryToDelete;

        if (claimAssetCategoryToDelete != null)
        {
            var mediaAssets = await _MediaAssetRepository.WhereAsync(s => s.ClaimAssetCategoryId == claimAssetCategoryToDelete.Id);
            var sortedMediaAssetsToUpdate = mediaAssets.OrderBy(mediaAsset => mediaAsset.Order).ToList();

            // Expects every claim to have a default category; if none exists, the Id access below
            // throws after the items have been read.
            var defaultClaimAssetCategoryToDelete = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(x =>
                x.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID
                && x.ClaimId == claimAssetCategoryToDelete.ClaimId);


            // The counter comes from the in-memory map, not the repository, so moved items are
            // numbered after what the map currently holds for the default category.
            var order = GetNextNameCounterForCategory(defaultClaimAssetCategoryToDelete.Id);
            // Moved items keep their relative order, sorted by Order, and get consecutive numbers
            // after the default category's last one.
            foreach (var mediaAsset in sortedMediaAssetsToUpdate)
            {
                mediaAsset.ClaimAssetCategoryId = defaultClaimAssetCategoryToDelete.Id;
                mediaAsset.Order = order++;
                mediaAsset.TrySetStatus(MediaMetaStatus.Migrated);
                await _MediaAssetRepository.SaveAsync(mediaAsset);
            }

            // The category is only marked Deleted, not removed, so the deletion can still be
            // synced.
            claimAssetCategoryToDelete.Status = ClaimAssetCategoryStatus.Deleted;
            await _ClaimAssetCategoryRepository.SaveAsync(claimAssetCategoryToDelete);
        }
    }

    public async Task<ClaimAssetCategory?> GetClaimAssetCategoryByIdAsync(Guid claimAssetCategoryId)
    {
        var item = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(claimAssetCategory => claimAssetCategory.Id == claimAssetCategoryId);
        return item;
    }

    public async Task GetThumbnailForMediaAsset(MediaAsset item)
    {
        if (item == null)
        {
            return;
        }

        _Log.LogDebug($"GetThumbnail for item: {item.Id} file: {item.Name}");

        // With no thumbnail name there is nothing to download, so a thumbnail is generated
        // locally.
        if (string.IsNullOrEmpty(item.ThumbnailFilename))
        {
            // Data is missing.
            _Log.LogDebug($"GetThumbnail. No data from the cloud. Need regenerate.");

            await GenerateThumbnailForMediaAsset(item).ConfigureAwait(false);
        }
        else if (!_LocalStorageService.Exists(item.ThumbnailFilename))
        {
            // get the data from the cloud
            if (!_AppService.Connected
            )
            {
                _Log.LogDebug($"GetThumbnail. No internet connection.");
                return;
            }


            // This is reached only when the thumbnail name is known but the file is not on the
            // device.
            var result = await _MediaServiceClient.DownloadMediaAssetAsync(item.ClaimAssetCategoryId, item.ThumbnailFilename, item.Type);
            if (result.Status != ServiceResultStatus.Success)
            {
                _Log.LogDebug($"GetThumbnail. Read cloud data error: {result.Status} / {result.Message}.");
                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded, false));
            }

            else if (result.Payload == null || result.Payload.Length == 0)
            {
                // Data is missing.
                _Log.LogDebug($"GetThumbnail. No data from the cloud. Need regenerate.");

                // An empty download is treated like a missing thumbnail and a new one is
                // generated.
                await GenerateThumbnailForMediaAsset(item).ConfigureAwait(false);
            }
            else
            {
                byte[] payload = result.Payload;

                // Encrypt the received data and store it to the device local storage
                var (encryptionKey, authenticationKey) = _EncryptionKeyProvider.KeyPair;
                // Thumbnails are stored only in encrypted form, using the current key pair; reads
                // go through decryption.
                var encryptedData = CryptoHelper.EncryptData(payload, encryptionKey, authenticationKey);

                _LocalStorageService.PutData(item.ThumbnailFilename, encryptedData);

                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.Loaded, false));
            }
        }
        else
        {
            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.Loaded, false));
        }
    }

    public async Task GetThumbnails(IEnumerable<MediaAsset> items = null)
    {
        // A plain flag with no lock; overlapping calls are skipped rather than queued.
        if (_ThumbnailsFetchingInProgress)
        {
            _Log.LogDebug($"GetThumbnails already started!");
            return;
        }

        _ThumbnailsFetchingInProgress = true;

        _Log.LogDebug($"GetThumbnails for {MediaAssets?.Count} count started!");

        // With no items passed, all known media assets are processed one after another.
        foreach (var mediaAsset in items ?? MediaAssets)
        {
            await GetThumbnailForMediaAsset(mediaAsset);
        }

        // If a thumbnail fetch throws, this line is never reached and later calls keep returning
        // early.
        _ThumbnailsFetchingInProgress = false;
    }

    public byte[] GetDecryptedFileData(string fileName)
    {
        return GetFileDataHelper(fileName, true);
    }

    /// <summary>
    /// Unsubscribes from the user and connectivity events when the instance is finalized.
    /// </summary>
    ~MediaService()
    {
        _UserService.UserChanged -= OnUserChanged;
        _AppService.ConnectivityChanged -= OnConnectivityChanged;
    }
}
