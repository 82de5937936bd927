using System.Collections.Concurrent;
using System.Linq.Expressions;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Exceptions;
using Lightning.MAUI.Core.KeyValueRepository;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Diagnostics;
using Lightning.MAUI.Http;
using Lightning.MAUI.Http.Models;
using LocalizationResourceManager.Maui;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Lang = Resources.Strings.AppResources;

namespace Lightning.MAUI.Core.Services;

public partial class MediaService : IMediaService, IResettable
{
    /// <summary>
    /// Returns true only when no other sync is running, every changed photo passes the updatable
    /// filter, and there is something to send: a changed photo or a category not yet uploaded.
    /// </summary>
    private async Task<bool> ShouldContinueWithSyncMediaMeta()
    {
        if (_IsChangedResourcesSyncing)
        {
            return false;
        }

        var repoResult = await _MediaAssetRepository.WhereAsync(x => x.Status != MediaMetaStatus.None);
        var localAssets = repoResult.ToList();

        var localUpdateableAssets = await FilterUpdatableMediaAssetsAsync(localAssets);
        // One changed photo failing the filter blocks the whole sync, so four changed photos with
        // three updatable returns false. With no changed photos this check passes.
        if (localAssets.Any() && localAssets.Count != localUpdateableAssets.Count)
        {
            return false;
        }

        var localUploadedCategoriesExists = await _ClaimAssetCategoryRepository.AnyAsync(
            x => x.Status != ClaimAssetCategoryStatus.Uploaded
        );

        // The variable name aside, this is true when some category is not yet uploaded.
        return localUploadedCategoriesExists || localUpdateableAssets.Any();
    }
}
