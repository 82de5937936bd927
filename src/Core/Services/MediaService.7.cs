using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Contracts.API;
using Lightning.MAUI.Core.Services.Contracts.Hooks;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.API.Request;
using Lightning.MAUI.Core.Services.Models.API.Response;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Sync;
using Lightning.MAUI.Core.Services.Models.Upload;
using Lightning.MAUI.Core.Shared.Contracts;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite;
using System.Linq;
using System.Linq.Expressions;
using static Lightning.MAUI.Core.Shared.Enums.ClaimAssetCategoryStatus;

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    #region Public Methods
    /// <summary>
    /// Update changed local resources.
    /// Changed resources(media, claim asset categories and claim asset(s)) will be synced with the maui backend.
    /// Before updating all changed resources, it will migrate all v1 updates because there were some changes in the model/database.
    /// </summary>
    public async Task<ServiceResult> UpdateChangedResources()
    {
        _Log.LogDebug("Update changed resources.");

        if (_UserService.User == null || _UserService.User.Authenticated == false)
        {
            _Log.LogDebug($"User or Auth error: User:{_UserService?.User?.Name} isAuth: {_UserService?.User?.Authenticated}");

            return new ServiceResult
            {
                Status = ServiceResultStatus.Error,
                Message = "Authentication failed"
            };
        }

        // Only one sync runs at a time; later callers wait here. The semaphore is released in the
        // finally block, so an exception in any step still frees it.
        await _Mutex.WaitAsync();

        // Raised only after the lock is held and always cleared in finally, so it reads true
        // exactly while this sync is in progress.
        _IsChangedResourcesSyncing = true;

        _Log.LogInformation("UpdateChangedResources: Start updating changed media resources.");

        try
        {
            #region Migrate and update claim categories and assets from v1

            _Log.LogDebug("Migrate and update claim categories and assets.");

            // Runs first so older records are brought into the current model before the status
            // queries below read them.
            await MigrateAndUpdateClaimCategoriesAndAssets();

            #endregion

            #region Claim Asset Categories Update

            _Log.LogDebug("Update NEW claim asset categories.");

            // Categories with status New are created before any asset upload, so assets added to a
            // new category have a category to refer to.
            var assetCategoriesWithNewStatus = await _ClaimAssetCategoryRepository.WhereAsync(s => s.Status != null
                && s.Status == ClaimAssetCategoryStatus.New);

            var updateAssetCategoryTaskList = assetCategoriesWithNewStatus.Select(UpdateAssetCategory);

            await Task.WhenAll(updateAssetCategoryTaskList);

            #endregion

            #region Claim Asset Updates

            _Log.LogDebug("Update claim asset categories that have status != NONE.");

            var updatedMediaAssets =
                await _MediaAssetRepository.WhereAsync(s => s.Status != MediaMetaStatus.None);

            // Only assets that pass this filter are sent; the rest keep their status and are
            // looked at again on the next run.
            var updatableMediaAssets = await FilterUpdatableMediaAssetsAsync(updatedMediaAssets);

            //New and Rotated are the 2 media asset states that can be updated
            var newOrRotatedMediaAssetsToUpdate = new List<Task>();
            
            //If a media asset is in an updated status, it means it exist in the backend and need either a:
            //  1. Status Update
            //  2. FTP update
            var updatableMediaAssetsToHandle = new List<Task>();
            
            var deletedMediaAssetsToHandle = new List<Task>();

            foreach (var item in updatableMediaAssets)
            {
                // Assets whose status is not listed here are left untouched in this run.
                switch (item.Status)
                {
                    case MediaMetaStatus.New:
                    case MediaMetaStatus.Rotated:
                        // The UI refresh is turned off for each asset; the whole batch is synced
                        // without redrawing per item.
                        newOrRotatedMediaAssetsToUpdate.Add(UpdateMediaAssetAsync(item, isUpload: true, refreshUI: false));
                        break;
                    case MediaMetaStatus.Updated:
                        // Updated and Migrated assets are handled the same way: they already exist
                        // in the back end and only need a status or file update.
                        updatableMediaAssetsToHandle.Add(HandleUpdatedMediaAsset(item));
                        break;
                    case MediaMetaStatus.Migrated:
                        updatableMediaAssetsToHandle.Add(HandleUpdatedMediaAsset(item));
                        break;
                    case MediaMetaStatus.Deleted:
                        // Deletions are started together with the other tasks but awaited last.
                        deletedMediaAssetsToHandle.Add(DeleteMediaAsset(item, false));
                        break;
                }
            }

            // New and Rotated media assets
            await Task.WhenAll(newOrRotatedMediaAssetsToUpdate);

            // Updated and migrated media assets
            await Task.WhenAll(updatableMediaAssetsToHandle);

            // Perform actual deletion of deleted media assets
            await Task.WhenAll(deletedMediaAssetsToHandle);

            #endregion

            #region Cleanup removed items

            _Log.LogDebug("Update deleted claim asset categories.");

            // Deleted categories are removed only after all asset work is done, so asset deletions
            // that refer to them have finished first.
            var assetCategoriesWithDeleteStatus = await _ClaimAssetCategoryRepository.WhereAsync(s => s.Status != null
                && s.Status == ClaimAssetCategoryStatus.Deleted);

            var deleteUpdateAssetCategoryTaskList =
                assetCategoriesWithDeleteStatus.Select(DeleteClaimAssetCategory);

            await Task.WhenAll(deleteUpdateAssetCategoryTaskList);

            #endregion

            return new ServiceResult
            {
                Status = ServiceResultStatus.Success,
            };
        }
        catch (Exception ex)
        {
            // The service is resolved here and may be missing, so the exception is still logged
            // when Application Insights is not registered.
            var appInsights = App.ServiceProvider.GetService<IAppInsightsService>();

            _Log.LogException("MediaService", "Exception Updating changed resources.", ex,
                 nameof(UpdateChangedResources));

            if (appInsights is not null)
            {
                appInsights.RecordException(ex, $"UpdateChangedResources exception: {ex.Message}");
            }

            // Failure carries no message, which tells it apart from the Error result returned when
            // the sign-in check fails.
            return new ServiceResult
            {
                Status = ServiceResultStatus.Failure
            };
        }
        finally
        {
            _IsChangedResourcesSyncing = false;

            _Mutex.Release();
        }
    }
    #endregion
}
