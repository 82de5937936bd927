using System.Diagnostics;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using Lightning.MAUI.Core.Constants;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Plugins.Media;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    protected static readonly SemaphoreSlim _Mutex = new(1, 1);
    protected static readonly SemaphoreSlim _MigrationMutex = new(1, 1);
    private static readonly Object _LockObject = new();

    private async Task HandleUpdatedMediaAsset(MediaAsset item)
    {
        // UpdateMediaAssetAsync is told the data changed only when a thumbnail had to be generated
        // here.
        var dataChanged = false;
        if (string.IsNullOrEmpty(item.ThumbnailFilename))
        {
            dataChanged = true;
            await GenerateThumbnailForMediaAsset(item);
        }
        await UpdateMediaAssetAsync(item, dataChanged, false);
    }

    private async Task<ClaimAssetCategory> SaveClaimAssetCategory(ClaimAssetCategory claimsAssetCategory)
    {
        if (claimsAssetCategory == null)
        {
            return default;
        }

        // The category is saved before any server call, so it survives if the app is offline or
        // the upload fails; it keeps its current status in that case.
        _Log.LogDebug("Saving claim asset category locally.");
        await _ClaimAssetCategoryRepository.SaveAsync(claimsAssetCategory)
            .ConfigureAwait(false);

        var assetCategoriesServerResult = new ServiceResult<ClaimAssetCategory>
        {
            Status = ServiceResultStatus.Error
        };
        if (_AppService.Connected)
        {
            assetCategoriesServerResult = await _MediaServiceClient.UpdateClaimAssetCategory(claimsAssetCategory)
                .ConfigureAwait(false);
        }

        _Log.LogDebug($"Update claim asset category request: {assetCategoriesServerResult?.Status}, {assetCategoriesServerResult?.Payload}");
        // When offline the result stays Error, so the second save only happens after a confirmed
        // upload.
        if (assetCategoriesServerResult.Status == ServiceResultStatus.Success)
        {
            claimsAssetCategory.Status = ClaimAssetCategoryStatus.Uploaded;
            _Log.LogDebug("Saving claim asset category.");
            await _ClaimAssetCategoryRepository.SaveAsync(claimsAssetCategory)
                .ConfigureAwait(false);
        }

        if (!ClaimAssetCategoriesForCurrentClaim.Contains(claimsAssetCategory))
        {
            ClaimAssetCategoriesForCurrentClaim.Add(claimsAssetCategory);
        }
        return claimsAssetCategory;
    }

    private async Task<bool> MigrateAndUpdateClaimCategoriesAndAssets()
    {
        try
        {
            // Load all ClaimAssetCategories from local storage
            var localClaimAssetCategories = await _ClaimAssetCategoryRepository.GetAllAsync();
            var autoClaimAssetCategories = localClaimAssetCategories.Where(claimAssetCategory => twinIds.Contains(claimAssetCategory.Id)).ToList();
            if (!autoClaimAssetCategories.Any())
            {
                return true;
            }
            
            var claimIds = autoClaimAssetCategories.Select(category => category.ClaimId);
            var distinctClaimIds = claimIds.Distinct();
            foreach(var claimId in distinctClaimIds)
            {
                var nonDefaultClaimAssetCategoriesForCurrentClaim = await _ClaimAssetCategoryRepository.WhereAsync(c => c.ClaimId == claimId && c.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ConfigureAwait(false);
                var assetCategoriesResult = await _MediaServiceClient.GetClaimAssetCategories(claimId);
                if (assetCategoriesResult.Status != ServiceResultStatus.Success)
                {
                    continue;
                }

                // The remote claim asset categories to save to local that excludes the automatic ones (with GUID 00000000-0000-0000-0000-000000000000)
                var remoteClaimAssetCategories = assetCategoriesResult.Payload!.Where(x => x.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ToList();
                if (remoteClaimAssetCategories.Any())
                {
                    foreach (var remoteClaimAssetCategory in remoteClaimAssetCategories)
                    {
                        // A category the user deleted locally keeps its Deleted status even though
                        // the server still returns it, so the server copy does not bring it back.
                        // Every other server category is marked Uploaded.
                        var duplicatedClaimAssetCategoryFromLocal = nonDefaultClaimAssetCategoriesForCurrentClaim.FirstOrDefault(x => x.Id == remoteClaimAssetCategory.Id);
                        if (duplicatedClaimAssetCategoryFromLocal == null ||
                            duplicatedClaimAssetCategoryFromLocal.Status != ClaimAssetCategoryStatus.Deleted)
                        {
                            remoteClaimAssetCategory.Status = ClaimAssetCategoryStatus.Uploaded;
                        }
                        else
                        {
                            remoteClaimAssetCategory.Status = ClaimAssetCategoryStatus.Deleted;
                        }
                    }
                    await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(remoteClaimAssetCategories);
                }
            }
            _Log.LogDebug($"Finished loading and updating claim asset categories.");
            return true;
        }
        catch(Exception ex)
        {
            _Log.LogDebug(ex.Message);
            _Log.LogDebug("Fatal error while migrating claim asset categories and assets, these are considered non-fatal operations, continue as normal.");
            // The caller receives false rather than an exception, because this step is treated as
            // non-fatal.
            return false;
        }
        finally
        {
            // This delay runs on every exit, including the early return and the error path, so
            // each call takes at least one second.
            await Task.Delay(1000);
        }
    }

    private async Task<ClaimAssetCategory?> GetOrCreateDefaultCategoryForClaim(Guid claimId)
    {
        var defaultClaimAssetCategory = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(c => c.ClaimId == claimId && c.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);
        // The server is asked only when no default category exists locally and the app is online.
        // The same response is also used to store the claim's custom categories.
        if (defaultClaimAssetCategory == null && _AppService.Connected)
        {
            var assetCategoriesResult = await _MediaServiceClient.GetClaimAssetCategories(claimId);
            if (assetCategoriesResult.Status == ServiceResultStatus.Success && assetCategoriesResult.Payload != null && assetCategoriesResult.Payload.Any())
            {
                defaultClaimAssetCategory = assetCategoriesResult.Payload.FirstOrDefault(cat => cat.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);
                await SaveServerCustomClaimAssetCategories(assetCategoriesResult.Payload, claimId);
            }
        }

        // When neither local storage nor the server has a default category, a new one is created.
        if (defaultClaimAssetCategory == null)
        {
            defaultClaimAssetCategory = await AddClaimsAssetCategory(null, null);
        }

        // A default category with no status is marked Uploaded and saved, so later sync passes do
        // not treat it as pending.
        if (defaultClaimAssetCategory.Status == null)
        {
            defaultClaimAssetCategory.Status = ClaimAssetCategoryStatus.Uploaded;
            await _ClaimAssetCategoryRepository.SaveAsync(defaultClaimAssetCategory)
                .ConfigureAwait(false);
        }

        if (!ClaimAssetCategoriesForCurrentClaim.Contains(defaultClaimAssetCategory))
        {
            ClaimAssetCategoriesForCurrentClaim.Add(defaultClaimAssetCategory);
        }

        // The id is set on every call, including when the category came from local storage.
        DefaultClaimAssetCategoryId = defaultClaimAssetCategory.Id;
        return defaultClaimAssetCategory;
    }

    private async Task SaveServerCustomClaimAssetCategories(IEnumerable<ClaimAssetCategory> claimAssetCategories, Guid claimId)
    {
        var remoteClaimAssetCategories = claimAssetCategories.Where(x => x.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ToList();
        if (remoteClaimAssetCategories.Any())
        {
            var nonDefaultClaimAssetCategories = await _ClaimAssetCategoryRepository.WhereAsync(x => x.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID && x.ClaimId == claimId);
            foreach (var remoteClaimAssetCategory in remoteClaimAssetCategories)
            {
                var claimAssetCategoryFromLocalStorage = nonDefaultClaimAssetCategories.FirstOrDefault(x => x.Id == remoteClaimAssetCategory.Id);
                // This uses the same rule as the migration: a locally deleted category stays
                // Deleted, and all other server categories become Uploaded.
                if (claimAssetCategoryFromLocalStorage == null || 
                    claimAssetCategoryFromLocalStorage.Status != ClaimAssetCategoryStatus.Deleted)
                {
                    remoteClaimAssetCategory.Status = ClaimAssetCategoryStatus.Uploaded;
                }
                else
                {
                    remoteClaimAssetCategory.Status = ClaimAssetCategoryStatus.Deleted;
                }
            }
            await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(remoteClaimAssetCategories);
        }
    }

    private void OnConnectivityChanged(object sender, EventArgs e)
    {
        _Log.LogInformation("OnConnectivityChanged");
        RefreshMediaAssetsWithDebounce();
    }

    private void OnUserChanged(object sender, EventArgs e)
    {
        _Log.LogInformation("OnUserChanged");
        RefreshMediaAssetsWithDebounce();
    }

    private void RefreshMediaAssetsWithDebounce()
    {
        // Connectivity and user changes within 2 seconds of each other collapse into a single
        // refresh.
        _refreshDebouncer.Debounce(2000, RefreshMediaAssets);
    }

    private void RefreshMediaAssets()
    {
        if (!_AppService.Connected)
        {
            return;
        }

        var user = _UserService.User;
        if (user is not { Authenticated: true })
        {
            return;
        }

        _backgroundTaskRunner.Run(async _ =>
        {
            _Log.LogInformation("RefreshMediaAssets: Refresh media resources - START.");

            // Fetch only once to avoid the asset sync to timeout on slower devices with a slower network connection
            if (!_HasFetchedInitialLookupData)
            {
                await RefreshLookupData();
            }

            if (await HasAnyToSync())
            {
                await UpdateChangedResources();
            }
        }, operationName: $"RefreshMediaAssets");
    }

    private async Task RefreshLookupData()
    {
        if (_AppService.Connected &&
            _UserService.User is { Authenticated: true })
        {
            var apiResult = await _MediaServiceClient.GetAssetCategories();
            // On any status other than Success or Offline, AssetCategories is left unchanged.
            switch (apiResult.Status)
            {
                case ServiceResultStatus.Success:
                    foreach (var item in apiResult.Payload!)
                    {
                        await _AssetCategoryRepository.SaveAsync(item).ConfigureAwait(false);
                    }
                    AssetCategories = apiResult.Payload!;
                    _HasFetchedInitialLookupData = true;
                    break;
                case ServiceResultStatus.Offline:
                    await RefreshLookupDataLocally();
                    break;
            }
        }
        else
        {
            await RefreshLookupDataLocally();
        }
    }

    private async Task RefreshLookupDataLocally()
    {
        var assetCategories = await _AssetCategoryRepository.GetAllAsync();
        AssetCategories = assetCategories;
    }

    private async Task UpdateAssetCategory(ClaimAssetCategory? item)
    {
        _Log.LogDebug($"UpdateAssetCategory {item} status: {item?.Status}");

        var result = new ServiceResult<ClaimAssetCategory>
        {
            Status = ServiceResultStatus.Error
        };
        // Offline, the result stays Error, the item is saved locally without becoming Uploaded,
        // and it is left for a later sync.
        if (_AppService.Connected)
        {
            result = await _MediaServiceClient.UpdateClaimAssetCategory(item!);
        }

        _Log.LogDebug($"UpdateAssetCategory {item} result status: {result?.Status}");
        if (result!.Status == ServiceResultStatus.Success)
        {
            item!.Status = ClaimAssetCategoryStatus.Uploaded;
        }

        await _ClaimAssetCategoryRepository.SaveAsync(item!);
    }

    private async Task DeleteClaimAssetCategory(ClaimAssetCategory? item)
    {
        _Log.LogDebug($"DeleteClaimAssetCategory {item?.Id} item.status: {item?.Status}");
        var result = new ServiceResult
        {
            Status = ServiceResultStatus.Error
        };
        if (_AppService.Connected)
        {
            result = await _MediaServiceClient.DeleteClaimAssetCategoryAsync(item!.Id);
        }
        
        _Log.LogDebug($"DeleteClaimAssetCategory {item?.Id} result: {result?.Status} / {result?.Message}");
        // The local row is removed only after the server confirms the delete. Offline or on
        // failure it stays, with its current status.
        if (result!.Status == ServiceResultStatus.Success)
        {
            await _ClaimAssetCategoryRepository.DeleteAsync(item!);
        }
    }

    private async Task<bool> HasAnyToSync()
    {
        // Busy codeflow because updates of MediaAssets are wiped out if not done after GetIcon or PutIcon
        // Lock it with a token now, since other things run in background and may become availlable to run during the Update process.
        if (!_AppService.Connected)
        {
            return false;
        }

        // The mutex is static, so one check runs at a time across every MediaService instance, not
        // just this one.
        return await Task.Run(async () =>
        {
            var result = false;
            using var _ = await _Mutex.LockAsyncWithTimeout("media_service_mutex");
            _Log.LogDebug("HasAnyToSync - mutex awaited");

            // The loop only repeats on an SQLite Busy error. Any other outcome, success or a
            // different exception, leaves it after a single pass.
            while (true) // Policy based retries, do not use while is C# 'best practise' (but okay IMO)
            {
                try
                {
                    _Log.LogDebug("HasAnyToSync - start checking for changes");
                    var list = await _MediaAssetRepository
                        .WhereAsync(media => !string.IsNullOrEmpty(media.FileName) &&
                            media.Status != (int?)MediaMetaStatus.Deleted &&
                            media.Status != (int?)MediaMetaStatus.Updated &&
                            media.Status != (int?)MediaMetaStatus.Current &&
                            media.Status != (int?)MediaMetaStatus.Progressive);

                    // Assets whose claim report submission is in progress are dropped here, so
                    // they neither count as pending nor get synced.
                    var filteredList = (await FilterUpdatableMediaAssetsAsync(list)).ToArray();
                    if (filteredList.Length != 0)
                    {
                        var incomingLength = filteredList.Where(media => media.Status == (int?)MediaMetaStatus.Incoming).Select(media => media.FileName).Count();
                        _Log.LogDebug($"HasAnyToSync media assets {filteredList.Length} incoming media assets {incomingLength}");
                        result = true;
                    }

                    // The summary is rebuilt on every successful pass, even when nothing needs
                    // syncing, so an empty list clears it.
                    MediaSummary = GetMediaSummary(filteredList);

                    _Log.LogDebug("HasAnyToSync - done checking for changes");
                    break;
                }
                catch (SQLite.SQLiteException sqliteEx) when (sqliteEx.Result == SQLite.SQLite3.Result.Busy)
                {
                    // A random wait of 2 to 5 seconds keeps competing retries from hitting the
                    // locked database again at the same moment.
                    await Task.Delay(Random.Shared.Next(2000, 5000));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Exception {ex.Message}");
                    Debug.WriteLine($"Type {ex.GetType()}");
                    Debug.WriteLine($"StackTrace {ex.StackTrace}");
                    _Log.LogError(ex, $"Exception state message: {ex.Message}");
                    // On any other error the method returns false and MediaSummary keeps its
                    // previous value.
                    break;
                }
            }
            
            return result;
        });
    }

    private async Task GenerateThumbnailForMediaAsset(MediaAsset item)
    {
        _Log.LogDebug($"GenerateThumbnail for item {item?.Name}/{item?.Id} has been started.");
        if (string.IsNullOrEmpty(item!.FileName))
        {
            _Log.LogDebug($"GenerateThumbnail fatal error. Item doesn't have filename!");
            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded));
            return;
        }

        // A file that is missing locally is downloaded first, and the thumbnail is built inside
        // the download callback rather than after it.
        if (!_LocalStorageService.Exists(item.FileName))
        {
            var isDownloaded = await SaveLargePhoto(
                item.ClaimAssetCategoryId, item.FileName, item.Type, async () =>
                {
                    await GenerateThumbnailForMediaAssetHelper(item);
                });
            if (!isDownloaded)
            {
                _Log.LogDebug($"GenerateThumbnail fatal error. Item can't be downloaded!");
                MediaAssetUpdated?.Invoke(this,
                    new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded));
                return;
            }
        }
        else
        {
            await GenerateThumbnailForMediaAssetHelper(item).ConfigureAwait(false);
        }
    }

    private async Task GenerateThumbnailForMediaAssetHelper(MediaAsset item, bool localOnly = false)
    {
        var data = GetFileDataHelper(item.FileName, true);
        if (data == default)
        {
            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded));
            return;
        }
        var _IsUpdateSuccessful = false;
        try
        {
            var (publicKey, privateKey) = _EncryptionKeyProvider.KeyPair;

            // The thumbnail is resized to ThumbHeight in both dimensions and encrypted before it
            // is written to local storage, just like the full image.
            var thumbnailFilename = item.FileName + "-thumb";
            var resizedImageData = _ImageResizerService.ResizeImage(data, ThumbHeight, ThumbHeight);
            var thumbData = CryptoHelper.EncryptData(resizedImageData, publicKey, privateKey);
            _LocalStorageService.PutData(thumbnailFilename, thumbData);
            item.ThumbnailFilename = thumbnailFilename;
            // The asset is marked Updated before the upload. ResetStatus clears this only after
            // the server accepts the upload.
            item.TrySetStatus(MediaMetaStatus.Updated);

            if (!localOnly)
            {
                var result = await _MediaServiceClient.UpdateMediaAssetAsync(item, data, resizedImageData);
                if (result.Status == ServiceResultStatus.Success)
                {
                    item.ResetStatus();
                    await _MediaAssetRepository.SaveAsync(item);
                    _IsUpdateSuccessful = true;
                }
                else
                {
                    _Log.LogDebug($"GenerateThumbnailHelper fatal error. UpdateMediaAssetAsync failed with result: {result.Message}.");
                    // This return still passes through the finally block, so listeners receive
                    // NotLoaded. The thumbnail file is already written at this point, but the
                    // asset itself is not saved.
                    return;
                }
            }
            else
            {
                await _MediaAssetRepository.SaveAsync(item);
                _IsUpdateSuccessful = true;
            }
        }
        catch (Exception ex)
        {
            _Log.LogDebugException("MediaService", "GenerateThumbnailHelper fatal error", ex, nameof(GenerateThumbnailForMediaAssetHelper));
        }
        finally
        {
            // Every path after the data check raises exactly one event: Loaded only when the asset
            // was saved, and NotLoaded otherwise, including after exceptions.
            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, (_IsUpdateSuccessful) ? MediaLoadingStatus.Loaded : MediaLoadingStatus.NotLoaded));
        }
    }

    private byte[]? GetFileDataHelper(string fileName, bool decryptFile = true)
    {
        if(string.IsNullOrEmpty(fileName))
        {
            _Log.LogDebug($"GetFileDataHelper error. Empty or null file name.");
            return default;
        }

        var result = _LocalStorageService.GetData(fileName);

        // A missing or zero-length entry is reported as null, the same as a failed decryption, so
        // callers cannot tell the two apart.
        if(result == default || result.Length == 0)
        {
            _Log.LogDebug($"GetFileDataHelper error. Local storage doesn't have encrypted data even if file name exists. Need to re-download.");
            return default;
        }

        if (decryptFile)
        {
            byte[] raw;

            try
            {
                var (privateKey, privateKeyMaterial) = _EncryptionKeyProvider.KeyPair;
                raw = CryptoHelper.DecryptData(result, privateKey, privateKeyMaterial);
            }
            catch (Exception ex)
            {
                _Log.LogException("MediaService", "GetFileDataHelper fatal error. Can't decrypt image data", ex, nameof(GetFileDataHelper));
                return default;
            }

            // An empty result after decryption is also treated as missing data that needs to be
            // downloaded again.
            if (raw == default || raw.Length == 0)
            {
                _Log.LogDebug($"GetFileDataHelper error. LocalStorage doesn't have filedata after decryption. Need to re-download.");
                return default;
            }

            return raw;
        }

        return result;
    }

    private async Task<IReadOnlyCollection<MediaAsset>> FilterUpdatableMediaAssetsAsync(IReadOnlyCollection<MediaAsset> mediaAssets)
    {
        if (!mediaAssets.Any())
        {
            return mediaAssets;
        }

        var claimAssetCategoryIds = mediaAssets.Select((MediaAsset mediaAsset) => mediaAsset.ClaimAssetCategoryId);
        var claimAssetCategories = await _ClaimAssetCategoryRepository.WhereAsync((ClaimAssetCategory category) => claimAssetCategoryIds.Contains(category.Id));

        // A category's id is excluded while its claim's report submission is in progress. Any
        // asset pointing to an id that matches no stored category is kept.
        var excludedClaimAssetCategoryIds = claimAssetCategories
            .Where(category => _ClaimService.IsClaimReportSubmissionInProgress(category.ClaimId))
            .Select((ClaimAssetCategory category) => category.Id).ToList();

        var filteredMediaAssets = mediaAssets
            .Where((MediaAsset mediaAsset) => !excludedClaimAssetCategoryIds.Contains(mediaAsset.ClaimAssetCategoryId))
            .ToList();
        
        return filteredMediaAssets;
    }

    /// <summary>
    /// Retrieve Cached Bytes from the phone's local storage if dowloaded already from Azure (and not past cacheDays)
    /// </summary>
    public async Task<byte[]?> RetrieveCachedBytes(string url, bool publicUrl = false, int cacheDays = 10)
    {
        var connected = _AppService.Connected;

        var key = GenerateKey(url);

        lock (_LockObject)
        {
            var res = _LocalStorageService.Get<CacheImageData>(key);

            if (res?.Bytes != null)
            {
                // Offline, cached bytes are returned even past their expiration date, because a
                // stale image is better than none. Online, only unexpired bytes are returned;
                // expired ones fall through to a fresh download.
                if (!connected || DateTime.UtcNow < res.ExpirationDate)
                {
                    return res.Bytes;
                }
            }

            // Offline with no usable cache entry there is nothing to fall back to, so the request
            // ends here without any network call.
            if (!connected)
            {
                return null;
            }

            // The expired entry is removed before downloading, so if the download fails the next
            // call also goes to the server instead of finding stale data while connected.
            if (res != null)
            {
                _LocalStorageService.Delete(key);
            }
        }
        // The lock is released before the network call, so other cache reads are not blocked while
        // the download runs. The cost is that two callers can download the same url at the same
        // time.
        try
        {
            var result = await _MediaServiceClient.RetrieveIcon(url, publicUrl);
            // A key equal to _KEY_BASE means the url was empty or could not be hashed. Such
            // results are returned but never stored, since every url like that would share one
            // cache slot.
            if (result.Status == ServiceResultStatus.Success && result.Payload != null && key != _KEY_BASE)
            {
                lock (_LockObject)
                {
                    // This is checked again under the lock because a concurrent call for the same
                    // url may have stored an entry during the download. The entry stored first
                    // wins, and its expiration date is kept.
                    var exist = _LocalStorageService.Get<CacheImageData>(key);

                    if (exist?.Bytes != null)
                    {
                        return exist.Bytes;
                    }

                    // With the default cacheDays of 10, an image downloaded now is served from the
                    // cache for the next ten days while online.
                    var item = new CacheImageData
                    {
                        Url = url,
                        ExpirationDate = DateTime.UtcNow.AddDays(cacheDays),
                        Bytes = result.Payload
                    };
                    _LocalStorageService.Put(key, item);
                }
            }

            return result.Payload;
        }
        catch (Exception ex)
        {
            _Log.LogDebugException("MediaService", "Retrieve Cached Bytes failed.", ex, nameof(RetrieveCachedBytes));
        }

        return null;
    }

    /// <summary>
    ///  Generate Cache Key for the Url
    /// </summary>
    private static string GenerateKey(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return _KEY_BASE;

        }

        try
        {
            // SHA-256 always produces 32 bytes, which Base64 turns into 44 characters. Every
            // url-derived key is therefore _KEY_BASE followed by exactly 44 characters, whatever
            // the url's length.
            byte[] urlBytes = Encoding.UTF8.GetBytes(url);

            byte[] hash = SHA256.HashData(urlBytes);

            string hashString = Convert.ToBase64String(hash);

            return _KEY_BASE + hashString;
        }
        catch (Exception)
        {

            // Important: it is better if you return the generic cache key to store this image because it still will be good to access the url images offline, but not of the very first time.
            return _KEY_BASE;
        }
    }
    /// <summary>
    /// This is the stored cache record. Bytes holds the downloaded payload as received, and
    /// ExpirationDate is in UTC so it compares against DateTime.UtcNow.
    /// </summary>
    public sealed class CacheImageData
    {
        public string Url { get; set; }
        public DateTime ExpirationDate { get; set; }
        public byte[] Bytes { get; set; }
    }
}
