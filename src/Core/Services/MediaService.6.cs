using System;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Constants;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Messages;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;


#if WINDOWS
using NativeMedia;
#elif ANDROID
using Com.Draralio.Lightning.Photocapture.Mmd.Library.NativeCamera;
#elif IOS
using UIKit;
using CoreMedia;
#endif

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    private async Task<bool> MigrateAndUpdateClaimCategoriesAndAssets()
    {
        bool result = false;
        Guid claimId;

        if(_ClaimService.SelectedClaim == null || _ClaimService.SelectedClaim.Id == null)
        {
            _Log.LogDebug("Migration. Couldn't start - no claim selected or claim missed his Id");
            return false;
        }

        if (_IsMigrated)
        {
            _Log.LogDebug($"Migration. Already migrated for claim {_ClaimService?.SelectedClaim?.Id}");
            return true;
        }

        if (!_AppService.Connected)
        {
            _Log.LogDebug("Cannot perform migration while not connected. Wait until next chance.");
            return true;
        }

        _Log.LogDebug($"Migration. Started for claim {_ClaimService?.SelectedClaim?.Id}");

        await _MigrationMutex.WaitAsync();

        claimId = _ClaimService.SelectedClaim.Id ?? Guid.Empty;

        try
        {
            if (_AppService.Connected)
            {
                var categoryServerRequest = await _MediaServiceClient.GetClaimAssetCategories(claimId);
                _Log.LogDebug($"Get claim asset categories request: {categoryServerRequest?.Status}, {categoryServerRequest?.Payload}");

                if (categoryServerRequest.Status == ServiceResultStatus.Success && categoryServerRequest.Payload != null && categoryServerRequest.Payload.Any())
                {
                    _Log.LogDebug($"Save server custom claim asset categories locally.");
                    await SaveServerCustomClaimAssetCategories(categoryServerRequest.Payload, claimId);

                    var cloudClaimAssetCategories = categoryServerRequest.Payload.Where(cat => cat.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);

                    if (!cloudClaimAssetCategories.Any())
                    {
                        // If cloud default claim category absent - quit.
                        return false;
                    }

                    var globalDefaultAssetCategoryObject = AssetCategories.FirstOrDefault(s => s.Id == AppConstants.DEFAULT_ASSET_CATEGORY_ID);

                    // If a local claim asset category repo contains a default category object, we must ensure that a cloud object exists with the same properties
                    ClaimAssetCategory cloudDefaultAssetCategory = cloudClaimAssetCategories.FirstOrDefault();
                    cloudDefaultAssetCategory.Status = ClaimAssetCategoryStatus.New;
                    cloudDefaultAssetCategory.Name = globalDefaultAssetCategoryObject.Name;

                    var defaultClaimAssetCategory = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(c => c.ClaimId == claimId && c.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);

                    if (defaultClaimAssetCategory != null)
                    {
                        var matchingCloudCategory = cloudClaimAssetCategories.FirstOrDefault(cat => defaultClaimAssetCategory.Id == cat.Id);

                        if (matchingCloudCategory != null)
                        {
                            if(1 == cloudClaimAssetCategories.Count())
                            {
                                // Positive case: local default category matches exact cloud object, and it's the only cloud object.
                                result = true;
                                return true;
                            }

                            /* Positive case:
                             *      local default category matches exact cloud object, but there are other cloud objects
                             *      That will be imported in next steps 
                             */
                            cloudDefaultAssetCategory = matchingCloudCategory;
                            cloudDefaultAssetCategory.Status = ClaimAssetCategoryStatus.Uploaded;
                        }
                    }

                    // Save a default category locally
                    _Log.LogDebug($"Save default asset category locally.");
                    await _ClaimAssetCategoryRepository.SaveAsync(cloudDefaultAssetCategory).ConfigureAwait(false);

                    var assetsServerRequest = await _MediaServiceClient.GetMediaAssetsAsync(cloudClaimAssetCategories.Select(cat => cat.Id.ToString()).ToList(), includeAll: true);
                    _Log.LogDebug($"Get media asset request: {assetsServerRequest?.Status}, {assetsServerRequest?.Payload}");

                    // Save assets
                    if (assetsServerRequest.Status == ServiceResultStatus.Success &&
                        assetsServerRequest.Payload?.Any() == true)
                    {
                        assetsServerRequest.Payload.ForEach(m => m.IsMigrated = true);
                        await _MediaAssetRepository.InsertOrReplaceAllAsync(assetsServerRequest.Payload);
                    }
                    else
                    {
                        _Log.LogDebug($"Migration. Couldn't load items from the cloud. Status: {assetsServerRequest.Status} / {assetsServerRequest.Message}");
                    }

                    var cloudClaimAssetCategoriesList = cloudClaimAssetCategories.Where(c => c.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ToList();
                    if (cloudClaimAssetCategoriesList.Any())
                    {
                        cloudClaimAssetCategoriesList.ForEach(c => c.Status = ClaimAssetCategoryStatus.Deleted);

                        _Log.LogDebug($"Save all asset categories locally.");
                        await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(cloudClaimAssetCategoriesList).ConfigureAwait(false);
                    }

                    var localDefaultClaimAssetCategoriesList =
                        await _ClaimAssetCategoryRepository.WhereAsync(c =>
                            c.ClaimId == claimId
                            && c.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID
                            && c.Id != cloudDefaultAssetCategory.Id
                            && c.Status != ClaimAssetCategoryStatus.Deleted);
                        
                    if (localDefaultClaimAssetCategoriesList.Any())
                    {
                        // Assign claim asset category to all assets in default category

                        var localDefaultClaimMediaAssetsList = MediaAssets.Where(m => localDefaultClaimAssetCategoriesList.Contains(m.ClaimAssetCategory)).ToList();
                        if (localDefaultClaimMediaAssetsList.Any())
                        {
                            localDefaultClaimMediaAssetsList.ForEach(anAsset => anAsset.ClaimAssetCategory = cloudDefaultAssetCategory);

                            _Log.LogDebug($"Save all asset categories locally.");
                            await _MediaAssetRepository.InsertOrReplaceAllAsync(localDefaultClaimMediaAssetsList);
                        }

                        localDefaultClaimAssetCategoriesList.ForEach(c => c.Status = ClaimAssetCategoryStatus.Deleted);

                        _Log.LogDebug($"Save all asset categories locally.");
                        await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(localDefaultClaimAssetCategoriesList).ConfigureAwait(false);
                    }
                }

                result = true;
            }
        }
        catch (Exception e)
        {
            _Log.LogDebugException("MediaService", "Migration failed with exception", e);
        }
        finally
        {
            _MigrationMutex.Release();
            _IsMigrated = result;
            _Log.LogDebug($"Migration. Done with result: {result}");
        }

        return result;
    }
}
