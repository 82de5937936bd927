namespace Lightning.MAUI.Core.Services
{
    using System.ComponentModel;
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

    public partial class MediaService : IMediaService, IResettable
    {
        public const int ResizedHeight = 600;
        private const int ThumbHeight = 80;
        private const string _KEY_BASE = "CacheImageData_";
        private readonly IAppService _AppService;
        private readonly IRepository<AssetCategory> _AssetCategoryRepository;
        private readonly IRepository<ClaimAssetCategory> _ClaimAssetCategoryRepository;
        private readonly IClaimsService _ClaimService;
        private readonly IEncryptionKeyProvider _EncryptionKeyProvider;
        private readonly IImageAdjustmentService _ImageResizerService;
        private readonly ILocalStorageService _LocalStorageService;
        private readonly ILogger<MediaService> _Log;
        private readonly IRepository<MediaAsset> _MediaAssetRepository;
        private readonly IMediaServiceClient _MediaServiceClient;
        private readonly IUserService _UserService;
        private readonly IBackgroundTaskRunner _backgroundTaskRunner;
        private bool _HasFetchedInitialLookupData = false;
        private bool _IsChangedResourcesSyncing = false;
        private bool _IsInitialized = false;
        private bool _IsMigrated = false;
        private Guid _LastInitialisedClaimId;
        private bool _ThumbnailsFetchingInProgress = false;
        private Debouncer _refreshDebouncer = new();

        public Guid DefaultClaimAssetCategoryId { get; private set; } = Guid.Empty;
        public IList<AssetCategory> AssetCategories { get; private set; } = new List<AssetCategory>();
        public IList<ClaimAssetCategory> ClaimAssetCategoriesForCurrentClaim { get; private set; } = new List<ClaimAssetCategory>();
        public IDictionary<Guid, IList<MediaAsset>> ClaimCategoryMediaAssetMap { get; } = new Dictionary<Guid, IList<MediaAsset>>();

        public MediaService(
            IClaimsService claimsService,
            IAppService appService,
            IMediaServiceClient mediaServiceClient,
            IEncryptionKeyProvider encryptionKeyProvider,
            ILocalStorageService localStorageService,
            IRepository<AssetCategory> assetCategoryrepository,
            IRepository<ClaimAssetCategory> claimsAssetCategoryRepository,
            IRepository<MediaAsset> mediaAssetRepository,
            IUserService userService,
            IImageAdjustmentService imageResizerService,
            IBackgroundTaskRunner backgroundTaskRunner,
            ILogger<MediaService> logProvider)
        {
            _Log = logProvider;
            _Log.LogDebug("Creating MediaService - Constructors");

            _ClaimService = claimsService;
            _AppService = appService;
            _MediaServiceClient = mediaServiceClient;
            _AssetCategoryRepository = assetCategoryrepository;
            _LocalStorageService = localStorageService;
            _EncryptionKeyProvider = encryptionKeyProvider;
            _ClaimAssetCategoryRepository = claimsAssetCategoryRepository;
            _MediaAssetRepository = mediaAssetRepository;
            _UserService = userService;
            _ImageResizerService = imageResizerService;
            _backgroundTaskRunner = backgroundTaskRunner;

            _AppService.ConnectivityChanged += OnConnectivityChanged;
            _UserService.UserChanged += OnUserChanged;
            // The user-changed handler is run once here so the service starts in the state for the
            // current user without waiting for the event.
            OnUserChanged(this, EventArgs.Empty);
        }

        public event EventHandler PhotoTaken;

        public event EventHandler<MediaAssetUpdateEventArgs> MediaAssetUpdated;

        public Task ResetAsync()
        {
            _Log.LogDebug("Selected Category Reset to null");
            SelectedCategory = null;
            // The reset is synchronous, and a completed task is returned.
            return Task.FromResult(true);
        }

        public bool IsAnyMediaAsset => ClaimCategoryMediaAssetMap.Values.Any(assets => assets.Any(asset => asset.IsOfDisplayableType()));

        public IList<MediaAsset> MediaAssets => ClaimCategoryMediaAssetMap.Values.Aggregate(new List<MediaAsset>(), (l, m) =>
        {
            l.AddRange(m);
            return l;
        });

        /// <summary>
        /// Gets if all media assets have description/caption.
        /// </summary>
        public bool AllMediaAssetsHaveCaptions => MediaAssets.Aggregate(true, (b, m) => b && m.HasValidDescription());

        /// <summary>
        /// Finds media asset by ID in the current claim
        /// </summary>
        /// <param name="id">Media Asset ID</param>
        /// <returns>MediaAsset object of provided ID or Null</returns>
        public MediaAsset GetMediaAssetById(Guid id)
        {
            // An empty map returns null without searching.
            if (ClaimCategoryMediaAssetMap == null || !ClaimCategoryMediaAssetMap.Any())
            {
                return null;
            }

            // Returns the first asset with a matching id found in any category list, or null when
            // there is none.
            return ClaimCategoryMediaAssetMap
                .Keys
                .Select(key => ClaimCategoryMediaAssetMap[key].FirstOrDefault(ma => ma.Id == id))
                .FirstOrDefault(mediaAsset => mediaAsset != null);
        }

        public ClaimAssetCategory SelectedCategory { get; private set; }

        public MediaAsset CoverMediaAsset { get; set; }

        public Task<ServiceResult> SyncWithRemote()
        {
            return UpdateChangedResources();
        }

        public async Task<ServiceResult> PrepareMediaAssetsToForceSync()
        {
            // The flattened list is copied once so the same set of assets is both queried and
            // updated.
            var mediaAssets = MediaAssets.ToList();
            if (mediaAssets.Any())
            {
                var mediaAssetsStatusResult = await _MediaServiceClient.GetInvalidMediaAssetIds(mediaAssets.Select(x => x.Id));

                _Log.LogDebug($"GET invalid media assets request: Status: {mediaAssetsStatusResult?.Status}, Payload: {mediaAssetsStatusResult?.Payload}");

                // When the invalid-asset query fails, every asset is treated as invalid, so a
                // failed check leads to a full resync rather than assets wrongly marked as synced.
                if (mediaAssetsStatusResult.Status != ServiceResultStatus.Success)
                {
                    mediaAssetsStatusResult.Payload = mediaAssets.Select(x => x.Id);
                }

                foreach (var mediaAsset in mediaAssets)
                {
                    // The status is reset before the new one is tried, so TrySetStatus starts from
                    // a clean state for each asset.
                    mediaAsset.ResetStatus();
                    // Assets listed in the payload need a resync and all others are marked synced.
                    // For example, with three local assets and a payload holding one of their ids,
                    // one becomes SyncRequired and two become Synced.
                    var newMetaStatus = mediaAssetsStatusResult.Payload.Contains(mediaAsset.Id) ? MediaMetaStatus.SyncRequired : MediaMetaStatus.Synced;
                    mediaAsset.TrySetStatus(newMetaStatus);
                }

                // All assets are written back in one call, after every status has been set.
                await _MediaAssetRepository.UpdateAllAsync(mediaAssets);
                _Log.LogDebug("Media assets are updated.");
            }
            return new ServiceResult();
        }

        /// <summary>
        /// Adds a photo.
        /// </summary>
        public async Task<ServiceResult<MediaAsset>> AddPhoto(byte[] unencryptedRawMediaData, double latitude, double longitude, bool localOnly = false,
            bool shouldReturnMediaAssetIfOffline = false, PhotoType? photoType = default)
        {
            // Set default response to error, for use if connectivity fails or offline
            var apiUploadResult = new ServiceResult<MediaAsset>
            {
                Status = ServiceResultStatus.Failure
            };
            try
            {
                var claim = _ClaimService.SelectedClaim;

                if (claim is null)
                {
                    _Log.LogDebug("Unable to add photo - no claim selected!");
                    throw new Exception("Claim service has no selecte claim, cannot store photo");
                }

                // AddPhoto only works for the claim last passed to initialisation; photos taken
                // after the selected claim changes are refused until the service is initialised
                // again, so assets never land in another claim's category map.
                if (_LastInitialisedClaimId != claim.Id)
                {
                    _Log.LogDebug($"Unable to log photo. Initialization mismatch! ({_LastInitialisedClaimId} / {claim.Id})");
                    throw new Exception("Please call MediaService.Initialize with the current claim before using the mediaservice");
                }

                var assetId = Guid.NewGuid();
                var filename = assetId.ToString();
                var thumbnailFilename = $"{filename}-thumb";

                // Generate a resized thumbnail of the media data
                var resizedMediaData = await Task.Run(() => _ImageResizerService.ResizeImage(unencryptedRawMediaData, ResizedHeight, ResizedHeight)).ConfigureAwait(false);
                var resizedMediaThumbData = await Task.Run(() => _ImageResizerService.ResizeImage(unencryptedRawMediaData, ThumbHeight, ThumbHeight)).ConfigureAwait(false);

                //Encrypt the data
                var key = _EncryptionKeyProvider.KeyPair;
                // Only the resized copies are encrypted and stored. The raw data passed in is
                // never written to local storage.
                var encryptedData = await Task.Run(() => CryptoHelper.EncryptData(resizedMediaData, key.Item1, key.Item2)).ConfigureAwait(false);
                var encryptedThumbData = await Task.Run(() => CryptoHelper.EncryptData(resizedMediaThumbData, key.Item1, key.Item2)).ConfigureAwait(false);

                // Get number of photos in current Claim
                var numberOfImagesForCurrentClaim = GetNextNameCounterForCategory(SelectedCategory.Id);

                // Save media to local storage
                await Task.Run(() => _LocalStorageService.PutData(filename, encryptedData)).ConfigureAwait(false);
                await Task.Run(() => _LocalStorageService.PutData(thumbnailFilename, encryptedThumbData)).ConfigureAwait(false);

                // Add the items to the camera asset category map
                var mediaAsset = new MediaAsset(MediaMetaStatus.New)
                {
                    ClaimAssetCategoryId = SelectedCategory.Id,
                    Name = $"IMG_{numberOfImagesForCurrentClaim}",
                    FileName = filename,
                    Size = resizedMediaData.Length,
                    Timestamp = DateTime.UtcNow,
                    Latitude = latitude,
                    Longitude = longitude,
                    Type = "jpg",
                    Order = numberOfImagesForCurrentClaim,
                    Description = "",
                    ThumbnailFilename = thumbnailFilename
                };

                if (photoType != null)
                {
                    mediaAsset.PhotoType = (PhotoType)photoType;
                }

                _Log.LogDebug("mediaAsset ready to save {@MediaAsset}", mediaAsset);

                if (!localOnly && _AppService.Connected)
                {
                    // Attempt API request
                    apiUploadResult = await _MediaServiceClient.CreateMediaAsset(mediaAsset, resizedMediaData, resizedMediaThumbData).ConfigureAwait(false);

                    // Use server-side details if success
                    if (apiUploadResult.Status == ServiceResultStatus.Success && apiUploadResult.Payload is not null)
                    {
                        // On a successful upload the server's copy of the asset replaces the local
                        // one. ResetStatus then clears the cache-bust status on it.
                        mediaAsset = apiUploadResult.Payload;
                        mediaAsset.ResetStatus(); // Remove Cache Bust
                    }
                }
                else
                {
                    // Offline, or local only option (take video/audio)
                    if (localOnly)
                    {
                        // A local-only call counts as a success even though nothing is uploaded.
                        // An offline call that is not local-only keeps the Failure status. Both
                        // carry the "Offline" message.
                        apiUploadResult.Status = ServiceResultStatus.Success;
                        if (shouldReturnMediaAssetIfOffline)
                        {
                            apiUploadResult.Payload = mediaAsset;
                        }
                    }
                    apiUploadResult.Message = "Offline";
                }
                _Log.LogDebug($"Upload media asset result: {apiUploadResult.Status}, {apiUploadResult.Message}");

                // The asset is saved locally in every case, including after a failed upload, so an
                // unsent photo stays stored on the device.
                await _MediaAssetRepository.SaveAsync(mediaAsset).ConfigureAwait(false);
                _Log.LogDebug($"MediaAsset has been saved: {new { mediaAsset?.FileName, mediaAsset?.Id }}");

                // The selected category is saved again as well, so its record is stored alongside
                // the new photo.
                await _ClaimAssetCategoryRepository.SaveAsync(SelectedCategory).ConfigureAwait(false);
                _Log.LogDebug($"ClaimAssetCategory has been saved: {SelectedCategory?.Name}");

                // Add to the claim catgory map
                if (!ClaimCategoryMediaAssetMap.ContainsKey(SelectedCategory.Id))
                {
                    ClaimCategoryMediaAssetMap[SelectedCategory.Id] = new List<MediaAsset>();
                }

                ClaimCategoryMediaAssetMap[SelectedCategory.Id].Add(mediaAsset);

                // Notify subscribers we had a photo taken and saved
                PhotoTaken?.Invoke(this, EventArgs.Empty);
                _Log.LogDebug("PhotoTaken event");

                return apiUploadResult;
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed here. Callers learn of it only through the
                // Failure status of the returned result.
                _Log.LogException("MediaService", $"Exception adding photo - Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService?.Connected}", ex);
            }
            return apiUploadResult;
        }

        public async Task<bool> SaveLargePhoto(Guid claimAssetCategoryId, string filename, string type, Func<Task> storeCompletionTask = null)
        {
            var result = false;
            if (!string.IsNullOrEmpty(filename) &&
                 !string.IsNullOrEmpty(type))
            {
                // Check if large photo already cached locally
                result = _LocalStorageService.Exists(filename);
                if (!result)
                {
                    var downloadAssetResult = await _MediaServiceClient.DownloadMediaAssetAsync(claimAssetCategoryId, filename, type);
                    _Log.LogDebug($"Download media asset (Category Id: {claimAssetCategoryId}, Name: {filename}) result: {downloadAssetResult?.Status}, {downloadAssetResult?.Message}");
                    // A failed download, a missing payload and an empty payload are all treated as
                    // a failure.
                    if (downloadAssetResult.Status == ServiceResultStatus.Success && downloadAssetResult.Payload is not null && downloadAssetResult.Payload.Length > 0)
                    {
                        result = true;
                        try
                        {
                            // Encrypt data and save
                            var key = _EncryptionKeyProvider.KeyPair;
                            var encryptedData = CryptoHelper.EncryptData(downloadAssetResult.Payload, key.Item1, key.Item2);
                            _Log.LogDebug($"Saving large photo locally. File name: {filename}");

                            // The completion callback runs after the write. If the write throws,
                            // the callback does not run here; the check at the end of the method
                            // calls it instead.
                            await Task.Run(() => _LocalStorageService.PutData(filename, encryptedData))
                                      .ContinueWith(_ => storeCompletionTask is null ? Task.CompletedTask : storeCompletionTask());
                        }
                        catch // Unable to save
                        {
                            result = false;
                        }
                    }
                }
            }

            // Whenever the result is false, the callback is awaited here, so callers that pass one
            // are always notified.
            if (!result && storeCompletionTask is not null) // Ensure callback will be called even if something went wrong
            {
                await storeCompletionTask();
            }
            return result;
        }

        public async Task SelectCategory(Guid claimAssetCategoryId)
        {
            if (claimAssetCategoryId == Guid.Empty)
            {
                // An empty id picks the claim's category that is based on the default asset
                // category. If the current claim has no such category, the id stays empty.
                claimAssetCategoryId = ClaimAssetCategoriesForCurrentClaim.FirstOrDefault(x => x.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID)?.Id ?? Guid.Empty;
            }

            // Selecting the category that is already selected does nothing and skips the
            // repository lookup.
            if (SelectedCategory != null && claimAssetCategoryId == SelectedCategory.Id)
            {
                return;
            }

            var category = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId);

            _Log.LogDebug($"Select category. Id: {category?.Id}, Name: {category?.Name}");

            if (category is not null)
            {
                // When no category matches the id, the previous selection is kept.
                SelectCategory(category);
            }
            else
            {
                _Log.LogDebug($"There is no category with id = {claimAssetCategoryId}");
            }
        }

        public void SelectCategory(ClaimAssetCategory category)
        {
            SelectedCategory = category;
        }

        public async Task<ClaimAssetCategory> AddClaimsAssetCategory(Guid? assetCategoryId = default, string name = null)
        {
            AssetCategory category = null;

            // Lookup data is refreshed once before the first category is added, so AssetCategories
            // is filled before it is searched.
            if (!_HasFetchedInitialLookupData)
            {
                await RefreshLookupData();
            }

            // If provided, search category cache for provided category
            if (assetCategoryId != null)
            {
                category = AssetCategories.FirstOrDefault(s => s.Id == assetCategoryId);
            }

            // Couldn't find category in cache or wasn't provided. Seed with default category.
            if (assetCategoryId == null || category is null)
            {
                // When the requested asset category is missing or was not given, the default asset
                // category is used. If that is missing too, the method throws.
                category = AssetCategories.FirstOrDefault(s => s.Id == AppConstants.DEFAULT_ASSET_CATEGORY_ID);
            }

            if (category is null)
            {
                _Log.LogDebug($"Unable to add asset category, Category is null - Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService?.Connected}");
                throw new Exception("Can't find any custom or default AssetCategory");
            }

            var claimsAssetCategory = new ClaimAssetCategory
            {
                ClaimId = _ClaimService.SelectedClaim.Id.Value,
                AssetCategoryId = category.Id,
                Name = name ?? category.Name,
                Status = ClaimAssetCategoryStatus.New,
                NameCounter = 0
            };

            var result = await SaveClaimAssetCategory(claimsAssetCategory);

            return result;
        }
    }
}
