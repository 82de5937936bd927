using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Storage;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Data.Repositories;
using Lightning.MAUI.Core.Resources.Strings;
using Lightning.MAUI.Core.Serialization;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Serialization;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Events;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    /// <summary>
    /// Prepares category and media state for a claim. Category setup and migration run only until
    /// they succeed once per claim; the category query and the category-to-media map are rebuilt on
    /// every call.
    /// </summary>
    public async Task Initialize(Guid claimId)
    {
        _Log.LogInformation("Initialize: Media service initialization.");

        // A selected category from another claim forces migration and initialization to rerun for
        // this one.
        if ((SelectedCategory == null) || (SelectedCategory.ClaimId != _ClaimService.SelectedClaim.Id))
        {
            _Log.LogDebug($"Wrong selected category. (Asset Category Id: {SelectedCategory?.AssetCategoryId})");
            _IsMigrated = false;
            _IsInitialized = false;
        }

        if (!_IsInitialized)
        {
            _Log.LogInformation("Initialize: Initializing media service.");

            if (!_HasFetchedInitialLookupData)
            {
                _Log.LogDebug("Refresh Lookup Data");
                await RefreshLookupData();
            }

            // Checked again because the refresh above may not have loaded lookup data; if not, no
            // default category is chosen and initialization is retried on the next call.
            if (_HasFetchedInitialLookupData)
            {
                ClaimAssetCategory? defaultCategory = await GetOrCreateDefaultCategoryForClaim(claimId);
                SelectCategory(defaultCategory);
                _Log.LogDebug($"Default category: Id = {defaultCategory?.AssetCategoryId}, Name = {defaultCategory?.Name}.");
                if (defaultCategory != null)
                {
                    _Log.LogDebug("Migration and updating claim categories and assets.");
                    bool isInitialized = await MigrateAndUpdateClaimCategoriesAndAssets();
                    // Stays false when migration fails, so the next call repeats the whole setup.
                    _IsInitialized = isInitialized;

                    if (_IsInitialized)
                    {
                        _Log.LogDebug("Media service is initialized.");
                    }
                }
            }
        }

        // A category with no status still counts as live; only those marked Deleted are left out.
        ClaimAssetCategoriesForCurrentClaim = await _ClaimAssetCategoryRepository.WhereAsync((ClaimAssetCategory s) => s.ClaimId == claimId && (s.Status == null || s.Status != null && s.Status != ClaimAssetCategoryStatus.Deleted));
        List<Guid> claimAssetCategoryIds = ClaimAssetCategoriesForCurrentClaim.Select((ClaimAssetCategory claimAssetCategory) => claimAssetCategory.Id).ToList();

        if (_AppService.Connected)
        {
            _Log.LogInformation("Initialize: Syncing Media assets.");

            ServiceResult<List<MediaAsset>> mediaAssetsResult = await _MediaServiceClient.GetMediaAssetsAsync(ClaimAssetCategoriesForCurrentClaim.Select((ClaimAssetCategory cat) => cat.Id.ToString()).ToList(), true);

            _Log.LogDebug($"GET Media assets request: Status: {mediaAssetsResult.Status}");

            if ((mediaAssetsResult.Status == ServiceResultStatus.Success) && (mediaAssetsResult.Payload != null))
            {
                _Log.LogDebug("Payload: " + mediaAssetsResult.Payload.Count);
                // Local media still New is never matched for deletion here.
                List<MediaAsset> localMedia = await _MediaAssetRepository.WhereAsync((MediaAsset m) => m.Status != MediaMetaStatus.New);
                List<MediaAsset> localMediaForClaim = localMedia.Where((MediaAsset l) => claimAssetCategoryIds.Contains(l.ClaimAssetCategoryId)).ToList();
                // An empty server payload marks every local non-New asset of these categories as
                // redundant, not none of them.
                List<MediaAsset> redundantLocalMedia = (mediaAssetsResult.Payload.Any() ? localMediaForClaim.Where((MediaAsset l) => !mediaAssetsResult.Payload.Select((MediaAsset s) => s.Id).Contains(l.Id)).ToList() : localMediaForClaim);

                if (redundantLocalMedia.Any())
                {
                    foreach (MediaAsset asset in redundantLocalMedia)
                    {
                        // Migrated assets are kept even when the server does not return them.
                        if (asset.Status != MediaMetaStatus.Migrated)
                        {
                            await DeleteMediaAsset(asset, true);
                        }
                    }
                }

                if (mediaAssetsResult.Payload.Any())
                {
                    // Runs after the deletions, so server records replace local ones and no server
                    // asset is removed by the step above.
                    await _MediaAssetRepository.InsertOrReplaceAllAsync(mediaAssetsResult.Payload);
                }
            }
        }
        // Cleared first so categories from a previous claim do not stay in the map.
        ClaimCategoryMediaAssetMap.Clear();
        foreach (ClaimAssetCategory claimAssetCategory2 in ClaimAssetCategoriesForCurrentClaim)
        {
            IDictionary<Guid, IList<MediaAsset>> categoryMediaAssetMap = ClaimCategoryMediaAssetMap;
            Guid id = claimAssetCategory2.Id;
            List<MediaAsset> value = await _MediaAssetRepository.WhereAsync((MediaAsset m) => m.ClaimAssetCategoryId == claimAssetCategory2.Id);
            categoryMediaAssetMap[id] = value;
        }
        // Picks the first asset that has the Cover flag, even when other flags are also set; null
        // when none has it.
        CoverMediaAsset = MediaAssets.FirstOrDefault((MediaAsset x) => x.PhotoType.HasFlag(PhotoType.Cover));
        _LastInitialisedClaimId = claimId;
        RefreshMediaAssetsWithDebounce();
    }
}
