#region

using Lightning.MAUI.Core.Constants;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Infrastructure.Configuration;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Models.Media;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#if ANDROID
using Lightning.MAUI.Platforms.Android.Services;
#elif IOS
using Lightning.MAUI.Platforms.iOS.Services;
#endif
#endregion

namespace Lightning.MAUI.Core.Services
{
    /// <summary>
    /// Represents a service responsible for managing media assets.
    /// </summary>
    public partial class MediaService(
        ILogger<MediaService> log,
        IOptions<MauiDependencyRegistrationConfiguration> options,
        ITelemetryService telemetryService,
        INavigationService navigationService,
        IDialogService dialogService,
        IAppService appService,
        IStringLocalizer<Strings> localizationService,
        ITaskProgress progress,
        ILightweightPreferences preferences,
        IMainThreadService mainThreadService,
        IAppVersionInformationService appVersionInformationService,
        AssemblyHelper assemblyHelper,
        IRepository<Claim> claimRepository,
        IRepository<ClaimAssetCategory> claimAssetCategoryRepository,
        IRepository<MediaAsset> mediaAssetRepository,
        IRepository<MediaArEstimateLineItem> mediaArEstimateLineItemRepository,
        IRepository<MediaAudio> mediaAudioRepository,
        IRepository<MediaAudioComment> mediaAudioCommentRepository,
        IRepository<MediaAudioCommentCoordinate> mediaAudioCommentCoordinateRepository,
        IRepository<MediaChecklistLineItem> mediaChecklistLineItemRepository,
        IRepository<MediaChecklistLineItemAnswer> mediaChecklistLineItemAnswerRepository,
        IRepository<MediaEstimateLineItem> mediaEstimateLineItemRepository,
        IRepository<MediaLabel> mediaLabelRepository,
        IRepository<MediaMarkup> mediaMarkupRepository,
        IRepository<ReportMediaData> reportMediaDataRepository,
        IRepository<MediaVideo> mediaVideoRepository,
        IRepository<MediaVideoComment> mediaVideoCommentRepository,
        IRepository<MediaVideoCommentCoordinate> mediaVideoCommentCoordinateRepository,
        IMediaServiceClient mediaServiceClient,
        INetworkAvailability networkAvailability,
        IPhotoConverterService photoConverterService,
        IFileProcessor fileProcessor,
        IUserService userService,
        ISyncServiceNotificationService syncServiceNotificationService,
        ISQLiteAsyncConnection sqliteAsyncConnection)
            : IMediaService, IResettable
    {
        private readonly MauiDependencyRegistrationConfiguration _NativePlatformOptions = options.Value;
        private readonly IAppVersionInformationService _AppVersionInformationService = appVersionInformationService;
        private readonly AssemblyHelper _AssemblyHelper = assemblyHelper;
        private readonly string? _AppVersion = assemblyHelper.GetVersionString();
        private readonly ILogger<MediaService> _Log = log;
        private readonly INavigationService _NavigationService = navigationService;
        private readonly IDialogService _DialogService = dialogService;
        private readonly IAppService _AppService = appService;
        private readonly IStringLocalizer<Strings> _LocalizationService = localizationService;
        private readonly ITelemetryService _TelemetryService = telemetryService;
        private readonly ITaskProgress _Progress = progress;
        private readonly ILightweightPreferences __Preferences = preferences;
        private readonly IMainThreadService _MainThreadService = mainThreadService;
        private readonly IRepository<Claim> _ClaimRepository = claimRepository;
        private readonly IRepository<ClaimAssetCategory> _ClaimAssetCategoryRepository = claimAssetCategoryRepository;
        private readonly IRepository<MediaAsset> _MediaAssetRepository = mediaAssetRepository;
        private readonly IRepository<MediaArEstimateLineItem> _MediaArEstimateLineItemRepository = mediaArEstimateLineItemRepository;
        private readonly IRepository<MediaAudio> _MediaAudioRepository = mediaAudioRepository;
        private readonly IRepository<MediaAudioComment> _MediaAudioCommentRepository = mediaAudioCommentRepository;
        private readonly IRepository<MediaAudioCommentCoordinate> _MediaAudioCommentCoordinateRepository = mediaAudioCommentCoordinateRepository;
        private readonly IRepository<MediaChecklistLineItem> _MediaChecklistLineItemRepository = mediaChecklistLineItemRepository;
        private readonly IRepository<MediaChecklistLineItemAnswer> _MediaChecklistLineItemAnswerRepository = mediaChecklistLineItemAnswerRepository;
        private readonly IRepository<MediaEstimateLineItem> _MediaEstimateLineItemRepository = mediaEstimateLineItemRepository;
        private readonly IRepository<MediaLabel> _MediaLabelRepository = mediaLabelRepository;
        private readonly IRepository<MediaMarkup> _MediaMarkupRepository = mediaMarkupRepository;
        private readonly IRepository<ReportMediaData> _ReportMediaDataRepository = reportMediaDataRepository;
        private readonly IRepository<MediaVideo> _MediaVideoRepository = mediaVideoRepository;
        private readonly IRepository<MediaVideoComment> _MediaVideoCommentRepository = mediaVideoCommentRepository;
        private readonly IRepository<MediaVideoCommentCoordinate> _MediaVideoCommentCoordinateRepository = mediaVideoCommentCoordinateRepository;
        private readonly IMediaServiceClient _MediaServiceClient = mediaServiceClient;
        private readonly INetworkAvailability _NetworkAvailability = networkAvailability;
        private readonly IPhotoConverterService _PhotoConverterService = photoConverterService;
        private readonly IFileProcessor _FileProcessor = fileProcessor;
        private readonly IUserService _UserService = userService;
        private readonly ISyncServiceNotificationService _SyncServiceNotificationService = syncServiceNotificationService;
        private readonly ISQLiteAsyncConnection _SQLiteAsyncConnection = sqliteAsyncConnection;
        private Guid _LastInitialisedClaimId = Guid.Empty;

        #region Media Asset

        /// <summary>
        /// Updates a media asset asynchronously. If refreshUI is true, the categories and media map of the current claim are reloaded.
        /// </summary>
        /// <param name="item">The media asset to update.</param>
        /// <param name="dataChanged">Indicates whether the data has changed.</param>
        /// <param name="refreshUI">Indicates whether to refresh the UI.</param>
        public async Task UpdateMediaAssetAsync(MediaAsset item, bool dataChanged, bool refreshUI)
        {
            /* Item added from capture or needs to be updated (metadata or file). */
            _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Create or update media asset: Name = {item.Name} [{item.Id}], Status = {item.Status}.");

            /* Mark the asset as updated in the cloud. */
            item.TrySetStatus(MediaMetaStatus.Updated);

            if (item.Status == MediaMetaStatus.New)
            {
                /* Only mark data as changed if this is a new media item since new items have extra meta-data that needs to be sent regardless of whether the file has changed or not. */
                dataChanged = true;
            }

            _Log.LogDebug($"UpdateMediaAsset {item} status: {item.Status}");

            await _MediaAssetRepository.SaveAsync(item);

            ServiceResult<MediaAsset> result = new()
            {
                Status = ServiceResultStatus.Failure
            };

            if (refreshUI)
            {
                /* An ovelay may have been swapped in or out and the category reference may or may not have been updated yet, 
                  so refresh the to avoid weirdness in the UI. */
                ClaimAssetCategoriesForCurrentClaim = await _ClaimAssetCategoryRepository.WhereAsync(s =>
                    s.ClaimId == _LastInitialisedClaimId &&
                    s.Status != null &&
                    s.Status != ClaimAssetCategoryStatus.Deleted).ConfigureAwait(false);

                ClaimCategoryMediaAssetMap.Clear();

                foreach (ClaimAssetCategory claimAssetCategory in ClaimAssetCategoriesForCurrentClaim)
                {
                    var claimCategoryMediaAssetMapForCurrentClaim = ClaimCategoryMediaAssetMap;

                    /* IList since ClaimCategoryMediaAssetMap (being a Dictionary) only supports IList as data. */
                    claimCategoryMediaAssetMapForCurrentClaim[claimAssetCategory.Id] =
                        await _MediaAssetRepository.WhereAsync(
                            m => m.ClaimAssetCategoryId == claimAssetCategory.Id).ConfigureAwait(false);
                }
            }

            MediaLoadingStatus statusId = MediaLoadingStatus.NotLoaded;
            MediaAsset savedItem = item;

            if (_AppService.Connected)
            {
                if (dataChanged)
                {
                    byte[]? image = GetFileDataHelper(item.FileName, true);
                    byte[]? thumbnailImage = GetFileDataHelper(item.ThumbnailFilename, true);

                    if (image != null && thumbnailImage != null)
                    {
                        result = new ServiceResult<MediaAsset>
                        {
                            Status = ServiceResultStatus.Success
                        };

                        if (item.Status == MediaMetaStatus.New)
                        {
                            /* POST - Create. */
                            _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Creating media asset: Name = {item.Name} [{item.Id}].");
                            ServiceResult<MediaAsset> ret = await _MediaServiceClient.CreateMediaAsset(item, image, thumbnailImage);

                            if (ret.Status == ServiceResultStatus.Success)
                            {
                                if (ret.Payload == null)
                                {
                                    result.Status = ServiceResultStatus.Error;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(ret.Payload?.AdjusterAlias))
                                    {
                                        _Log.LogWarning($"{nameof(UpdateMediaAssetAsync)}: Photo {ret.Payload?.Name} [{ret.Payload?.Id}] adjuster alias value is not set - return error.");
                                        result.Status = ServiceResultStatus.Error;
                                    }
                                    else
                                    {
                                        _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Media asset created: Name = {item.Name} [{item.Id}].");

                                        /* Save updated file URIs. */
                                        await _MediaAssetRepository.SaveAsync(ret.Payload);

                                        _Log.LogDebug($"UpdateMediaAsset {item} result status: {result.Status}");

                                        /* Update the response object in the map. */
                                        if (ClaimCategoryMediaAssetMap.ContainsKey(item.ClaimAssetCategoryId))
                                        {
                                            int index = ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId].IndexOf(item);

                                            if (index != -1)
                                            {
                                                ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId][index] = ret.Payload;
                                            }
                                        }

                                        savedItem = ret.Payload;
                                    }
                                }
                            }
                            else
                            {
                                result.Status = ret.Status;
                            }
                        }
                        else
                        {
                            /* PUT - Update. */
                            _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Updating media asset: Name = {item.Name} [{item.Id}].");
                            result = await _MediaServiceClient.UpdateMediaAssetAsync(item, image, thumbnailImage);
                        }
                    }
                    else
                    {
                        _Log.LogDebug($"UpdateMediaAsset {item} result: No file or thumb were found. Skip updating.");
                    }
                }
                else
                {
                    _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Updating media asset metadata: Name = {item.Name} [{item.Id}].");
                    result = await _MediaServiceClient.UpdateMediaAssetMetaDataAsync(item);
                }

                _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Update media asset updated: Name = {item.Name} [{item.Id}], result status: = {result?.Status}.");

                if (result.Status == ServiceResultStatus.Success)
                {
                    /* Mark as saved in the cloud. */
                    item.ResetStatus();
                    savedItem.ResetStatus();
                    await _MediaAssetRepository.SaveAsync(savedItem);

                    statusId = MediaLoadingStatus.Loaded;
                }
                else
                {
                    statusId = MediaLoadingStatus.Error;
                    _Log.LogWarning($"{nameof(UpdateMediaAssetAsync)}: Failed to create or update media asset: Name = {item.Name} [{item.Id}], reason: {result.Message}.");
                }
            }
            else
            {
                _Log.LogDebug($"UpdateMediaAsset {item} result status: {result.Status} => no connection");
            }

            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, statusId, true));
        }
        #endregion
    }
}
