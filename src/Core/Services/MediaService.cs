/*
 * Keeps the selected claim's photos and photo categories in three places: local repositories,
 * encrypted local file storage and an in-memory map from category id to assets. It also syncs them
 * with a remote media service. Initialize loads a claim's categories and assets and must run
 * before AddPhoto, which checks the claim id that Initialize recorded. Local changes are marked
 * with MediaMetaStatus and ClaimAssetCategoryStatus values and are pushed later by
 * UpdateChangedResources. That sync is started by a debounced background refresh that connectivity
 * changes, user changes and Initialize schedule. Image bytes are encrypted with the key provider's
 * key pair before every local write and decrypted on read. A static semaphore serialises the sync
 * pass and the pending-change check, and a second one serialises the migration step.
 */
namespace Lightning.MAUI.Core.Services
{
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Security.Cryptography;
    using System.Text;
    using Lightning.MAUI.Core.Contracts;
    using Lightning.MAUI.Core.Enums;
    using Lightning.MAUI.Core.Extensions;
    using Lightning.MAUI.Core.Helpers;
    using Lightning.MAUI.Core.Infrastructure;
    using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
    using Lightning.MAUI.Core.Plugins.LocalStorage;
    using Lightning.MAUI.Core.Plugins.Media;
    using Lightning.MAUI.Core.Services.Contracts;
    using Lightning.MAUI.Core.Services.Enums;
    using Lightning.MAUI.Core.Services.Models.Media;
    using Lightning.MAUI.Core.Shared.Cryptography;
    using Lightning.MAUI.Core.Shared.Enums;
    using Lightning.MAUI.Core.Shared.Models;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using SQLite;
    using static Lightning.MAUI.Core.Shared.Enums.ClaimAssetCategoryStatus;

    public partial class MediaService : IMediaService, IResettable
    {
        /// <summary>
        /// Passed as both size arguments to ResizeImage in AddPhoto. Only this resized image is
        /// encrypted, stored and uploaded; the raw bytes given to AddPhoto are not persisted.
        /// </summary>
        public const int ResizedHeight = 600;
        /// <summary>
        /// Thumbnail size used both when a photo is added and when
        /// GenerateThumbnailForMediaAssetHelper rebuilds a missing thumbnail.
        /// </summary>
        private const int ThumbHeight = 80;
        /// <summary>
        /// Prefix of every image-cache key. GenerateKey returns the bare prefix for an empty URL or
        /// when hashing fails, and RetrieveCachedBytes will not write an entry under that bare key.
        /// </summary>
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
        /// <summary>
        /// Set only after RefreshLookupData gets a Success from the server. While it is false,
        /// Initialize skips creating and selecting the default category, and AddClaimsAssetCategory
        /// and the background refresh fetch the lookup data again.
        /// </summary>
        private bool _HasFetchedInitialLookupData = false;
        /// <summary>
        /// True for the whole UpdateChangedResources pass and cleared in its finally block;
        /// ShouldContinueWithSyncMediaMeta returns false while it is set.
        /// </summary>
        private bool _IsChangedResourcesSyncing = false;
        /// <summary>
        /// Cleared by Initialize whenever the selected category is missing or belongs to another
        /// claim, which forces the default-category and migration steps to run again.
        /// </summary>
        private bool _IsInitialized = false;
        /// <summary>
        /// Written from the migration result in the finally block of
        /// MigrateAndUpdateClaimCategoriesAndAssets; once true, later calls return at once.
        /// </summary>
        private bool _IsMigrated = false;
        /// <summary>
        /// Set at the end of Initialize. AddPhoto refuses to work when it differs from the selected
        /// claim, and UpdateMediaAssetAsync with refreshUI reloads the categories of this claim.
        /// </summary>
        private Guid _LastInitialisedClaimId;
        /// <summary>
        /// Set and cleared by GetThumbnails so that a second call made while a pass is running
        /// returns immediately instead of fetching the same thumbnails again.
        /// </summary>
        private bool _ThumbnailsFetchingInProgress = false;
        /// <summary>
        /// Connectivity changes, user changes and the end of Initialize all go through this
        /// debouncer with a 2000 ms delay before RefreshMediaAssets.
        /// </summary>
        private Debouncer _refreshDebouncer = new();

        /// <summary>
        /// Filled by GetOrCreateDefaultCategoryForClaim with the id of the claim's category that
        /// has the default asset category id; Guid.Empty until then.
        /// </summary>
        public Guid DefaultClaimAssetCategoryId { get; private set; } = Guid.Empty;
        public IList<AssetCategory> AssetCategories { get; private set; } = new List<AssetCategory>();
        /// <summary>
        /// Replaced wholesale by Initialize and by UpdateMediaAssetAsync with refreshUI;
        /// SaveClaimAssetCategory and GetOrCreateDefaultCategoryForClaim append to it when the
        /// category is not already in it.
        /// </summary>
        public IList<ClaimAssetCategory> ClaimAssetCategoriesForCurrentClaim { get; private set; } = new List<ClaimAssetCategory>();
        /// <summary>
        /// Keys are ClaimAssetCategory ids. The instance is never replaced, only cleared and
        /// refilled by Initialize and UpdateMediaAssetAsync, so a caller holding it sees AddPhoto
        /// appends and delete removals directly.
        /// </summary>
        public IDictionary<Guid, IList<MediaAsset>> ClaimCategoryMediaAssetMap { get; } = new Dictionary<Guid, IList<MediaAsset>>();

        /// <summary>
        /// Subscribes to connectivity and user changes, then calls OnUserChanged once by hand so a
        /// debounced refresh is scheduled even if no event is ever raised.
        /// </summary>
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

            // These subscriptions keep this instance reachable from the app and user services; the
            // finalizer removes them.
            _AppService.ConnectivityChanged += OnConnectivityChanged;
            _UserService.UserChanged += OnUserChanged;
            OnUserChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by AddPhoto after the asset is saved and added to the in-memory map, never on the
        /// failure path.
        /// </summary>
        public event EventHandler PhotoTaken;

        /// <summary>
        /// Carries the asset id and a Loaded, NotLoaded or Error state from the thumbnail,
        /// thumbnail-generation and upload methods; UpdateMediaAssetAsync passes true as the third
        /// argument, the thumbnail paths pass false or nothing.
        /// </summary>
        public event EventHandler<MediaAssetUpdateEventArgs> MediaAssetUpdated;

        /// <summary>
        /// Clears only the selection; the maps, flags and cover remain. AddPhoto needs
        /// SelectedCategory, so until SelectCategory or Initialize runs again it ends in its catch
        /// block and returns the Failure result.
        /// </summary>
        public Task ResetAsync()
        {
            _Log.LogDebug("Selected Category Reset to null");
            SelectedCategory = null;
            return Task.FromResult(true);
        }

        /// <summary>
        /// False for an empty map; non-displayable assets such as those filtered out by
        /// IsOfDisplayableType do not count.
        /// </summary>
        public bool IsAnyMediaAsset => ClaimCategoryMediaAssetMap.Values.Any(assets => assets.Any(asset => asset.IsOfDisplayableType()));

        /// <summary>
        /// Builds a new list on every access by concatenating each category's list in dictionary
        /// order. Changing the returned list does not touch the map, but its items are the same
        /// asset objects.
        /// </summary>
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
            // An empty map returns null without scanning; otherwise each category list is searched
            // and the first non-null match wins.
            if (ClaimCategoryMediaAssetMap == null || !ClaimCategoryMediaAssetMap.Any())
            {
                return null;
            }

            return ClaimCategoryMediaAssetMap
                .Keys
                .Select(key => ClaimCategoryMediaAssetMap[key].FirstOrDefault(ma => ma.Id == id))
                .FirstOrDefault(mediaAsset => mediaAsset != null);
        }

        /// <summary>
        /// Changed only through the SelectCategory overloads and ResetAsync; AddPhoto files every
        /// new photo under this category and saves it again.
        /// </summary>
        public ClaimAssetCategory SelectedCategory { get; private set; }

        /// <summary>
        /// Set by Initialize to the first asset whose PhotoType has the Cover flag, and cleared by
        /// the delete methods when that asset is removed.
        /// </summary>
        public MediaAsset CoverMediaAsset { get; set; }

        /// <summary>
        /// Public entry to the full sync; it is the same pass as UpdateChangedResources, including
        /// its authentication check and mutex.
        /// </summary>
        public Task<ServiceResult> SyncWithRemote()
        {
            return UpdateChangedResources();
        }

        /// <summary>
        /// Asks the server which of the current assets are invalid and re-marks every asset from
        /// that answer. If the request does not succeed, every id is treated as invalid. For
        /// example, with assets A, B and C and a server answer of [B], B becomes SyncRequired while
        /// A and C become Synced.
        /// </summary>
        public async Task<ServiceResult> PrepareMediaAssetsToForceSync()
        {
            // Works on a snapshot because MediaAssets builds a new list on each read.
            var mediaAssets = MediaAssets.ToList();
            if (mediaAssets.Any())
            {
                var mediaAssetsStatusResult = await _MediaServiceClient.GetInvalidMediaAssetIds(mediaAssets.Select(x => x.Id));

                _Log.LogDebug($"GET invalid media assets request: Status: {mediaAssetsStatusResult?.Status}, Payload: {mediaAssetsStatusResult?.Payload}");

                if (mediaAssetsStatusResult.Status != ServiceResultStatus.Success)
                {
                    mediaAssetsStatusResult.Payload = mediaAssets.Select(x => x.Id);
                }

                foreach (var mediaAsset in mediaAssets)
                {
                    // The status is reset first so TrySetStatus starts from the cleared state
                    // rather than whatever pending status the asset had.
                    mediaAsset.ResetStatus();
                    var newMetaStatus = mediaAssetsStatusResult.Payload.Contains(mediaAsset.Id) ? MediaMetaStatus.SyncRequired : MediaMetaStatus.Synced;
                    mediaAsset.TrySetStatus(newMetaStatus);
                }

                // All statuses are written in one batch after the loop; nothing is saved if the
                // server call throws.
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
            // Every exception, including the two thrown below for a missing claim or an
            // uninitialised service, ends in the catch, which logs and returns the Failure result;
            // PhotoTaken is then not raised.
            try
            {
                var claim = _ClaimService.SelectedClaim;

                if (claim is null)
                {
                    _Log.LogDebug("Unable to add photo - no claim selected!");
                    throw new Exception("Claim service has no selecte claim, cannot store photo");
                }

                // Initialize records the claim it loaded; a different claim means the map and
                // SelectedCategory may belong to another claim, so the photo is refused.
                if (_LastInitialisedClaimId != claim.Id)
                {
                    _Log.LogDebug($"Unable to log photo. Initialization mismatch! ({_LastInitialisedClaimId} / {claim.Id})");
                    throw new Exception("Please call MediaService.Initialize with the current claim before using the mediaservice");
                }

                // A fresh Guid is both the asset's file name and the base of its thumbnail name;
                // the "-thumb" suffix matches the one GenerateThumbnailForMediaAssetHelper uses,
                // so both paths write the same key.
                var assetId = Guid.NewGuid();
                var filename = assetId.ToString();
                var thumbnailFilename = $"{filename}-thumb";

                // Generate a resized thumbnail of the media data
                var resizedMediaData = await Task.Run(() => _ImageResizerService.ResizeImage(unencryptedRawMediaData, ResizedHeight, ResizedHeight)).ConfigureAwait(false);
                // Both sizes are made from the raw input, not from each other, and the resize and
                // encryption steps run on the thread pool via Task.Run.
                var resizedMediaThumbData = await Task.Run(() => _ImageResizerService.ResizeImage(unencryptedRawMediaData, ThumbHeight, ThumbHeight)).ConfigureAwait(false);

                //Encrypt the data
                var key = _EncryptionKeyProvider.KeyPair;
                // Item1 and Item2 are the same key and IV pair that other methods deconstruct as
                // (key, iv), so GetFileDataHelper can decrypt what is written here.
                var encryptedData = await Task.Run(() => CryptoHelper.EncryptData(resizedMediaData, key.Item1, key.Item2)).ConfigureAwait(false);
                var encryptedThumbData = await Task.Run(() => CryptoHelper.EncryptData(resizedMediaThumbData, key.Item1, key.Item2)).ConfigureAwait(false);

                // Get number of photos in current Claim
                var numberOfImagesForCurrentClaim = GetNextNameCounterForCategory(SelectedCategory.Id);

                // Save media to local storage
                await Task.Run(() => _LocalStorageService.PutData(filename, encryptedData)).ConfigureAwait(false);
                // Both files are written before any server call, so the local copy exists even if
                // the upload fails or is skipped. The name counter taken above gives, for a
                // category whose highest displayable Order is 2, the name IMG_3 and Order 3.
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

                // Only an explicit photo type overrides the default PhotoType of a new MediaAsset.
                if (photoType != null)
                {
                    mediaAsset.PhotoType = (PhotoType)photoType;
                }

                _Log.LogDebug("mediaAsset ready to save {@MediaAsset}", mediaAsset);

                // Uploads only when not localOnly and online. On success the server's copy
                // replaces the local object and its status is reset, so it is not sent again. On
                // any other result the asset stays New and UpdateChangedResources creates it
                // later.
                if (!localOnly && _AppService.Connected)
                {
                    // Attempt API request
                    apiUploadResult = await _MediaServiceClient.CreateMediaAsset(mediaAsset, resizedMediaData, resizedMediaThumbData).ConfigureAwait(false);

                    // Use server-side details if success
                    if (apiUploadResult.Status == ServiceResultStatus.Success && apiUploadResult.Payload is not null)
                    {
                        // The server copy is what gets saved and added to the map below, so
                        // server-set fields replace the locally built ones.
                        mediaAsset = apiUploadResult.Payload;
                        mediaAsset.ResetStatus(); // Remove Cache Bust
                    }
                }
                else
                {
                    // Offline, or local only option (take video/audio)
                    if (localOnly)
                    {
                        // localOnly reports Success without touching the server, with the asset in
                        // the payload only if asked. Offline without localOnly leaves the status
                        // Failure and the payload null; both cases get the message "Offline".
                        apiUploadResult.Status = ServiceResultStatus.Success;
                        if (shouldReturnMediaAssetIfOffline)
                        {
                            apiUploadResult.Payload = mediaAsset;
                        }
                    }
                    apiUploadResult.Message = "Offline";
                }
                _Log.LogDebug($"Upload media asset result: {apiUploadResult.Status}, {apiUploadResult.Message}");

                // The asset row is saved in every branch that reaches here, so a failed upload
                // still leaves a New row for later sync.
                await _MediaAssetRepository.SaveAsync(mediaAsset).ConfigureAwait(false);
                _Log.LogDebug($"MediaAsset has been saved: {new { mediaAsset?.FileName, mediaAsset?.Id }}");

                // SelectedCategory is saved again alongside the photo.
                await _ClaimAssetCategoryRepository.SaveAsync(SelectedCategory).ConfigureAwait(false);
                _Log.LogDebug($"ClaimAssetCategory has been saved: {SelectedCategory?.Name}");

                // Add to the claim catgory map
                if (!ClaimCategoryMediaAssetMap.ContainsKey(SelectedCategory.Id))
                {
                    // A category that has no list yet gets one before the photo is appended.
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
                // The returned result may already hold the server's answer if the exception
                // happened after the upload.
                _Log.LogException("MediaService", $"Exception adding photo - Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService?.Connected}", ex);
            }
            return apiUploadResult;
        }

        /// <summary>
        /// Returns true when the file is already stored locally or has been downloaded, encrypted
        /// and stored. storeCompletionTask runs once after a successful download-and-store or once
        /// on any failure, including empty arguments. When the file already exists it is not called
        /// at all.
        /// </summary>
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
                    // The full image is fetched by category id, file name and type; a Success with
                    // an empty payload counts as a failure.
                    var downloadAssetResult = await _MediaServiceClient.DownloadMediaAssetAsync(claimAssetCategoryId, filename, type);
                    _Log.LogDebug($"Download media asset (Category Id: {claimAssetCategoryId}, Name: {filename}) result: {downloadAssetResult?.Status}, {downloadAssetResult?.Message}");
                    if (downloadAssetResult.Status == ServiceResultStatus.Success && downloadAssetResult.Payload is not null && downloadAssetResult.Payload.Length > 0)
                    {
                        result = true;
                        try
                        {
                            // Encrypt data and save
                            var key = _EncryptionKeyProvider.KeyPair;
                            // Stored encrypted with the same key pair as every other local media
                            // file, so GetFileDataHelper can read it back.
                            var encryptedData = CryptoHelper.EncryptData(downloadAssetResult.Payload, key.Item1, key.Item2);
                            _Log.LogDebug($"Saving large photo locally. File name: {filename}");

                            await Task.Run(() => _LocalStorageService.PutData(filename, encryptedData));
                        }
                        catch // Unable to save
                        {
                            // An encryption or storage error turns the result to false, which
                            // sends control to the failure callback below instead of the success
                            // one.
                            result = false;
                        }

                        if (result && storeCompletionTask is not null)
                        {
                            await storeCompletionTask();
                        }
                    }
                }
            }

            // Reached for every false result, so the callback cannot run twice: the success branch
            // only runs it when result is true.
            if (!result && storeCompletionTask is not null) // Ensure callback will be called even if something went wrong
            {
                await storeCompletionTask();
            }
            return result;
        }

        /// <summary>
        /// Guid.Empty selects the claim's default category from
        /// ClaimAssetCategoriesForCurrentClaim, and remains Empty if there is none. Choosing the
        /// already selected id does nothing, and an id not found in the repository is logged and
        /// leaves the selection unchanged.
        /// </summary>
        public async Task SelectCategory(Guid claimAssetCategoryId)
        {
            if (claimAssetCategoryId == Guid.Empty)
            {
                claimAssetCategoryId = ClaimAssetCategoriesForCurrentClaim.FirstOrDefault(x => x.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID)?.Id ?? Guid.Empty;
            }

            if (SelectedCategory != null && claimAssetCategoryId == SelectedCategory.Id)
            {
                return;
            }

            // The category comes from the repository, not from
            // ClaimAssetCategoriesForCurrentClaim, so it may be a different object from the one in
            // that list.
            var category = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId);

            _Log.LogDebug($"Select category. Id: {category?.Id}, Name: {category?.Name}");

            if (category is not null)
            {
                SelectCategory(category);
            }
            else
            {
                _Log.LogDebug($"There is no category with id = {claimAssetCategoryId}");
            }
        }

        /// <summary>
        /// Sets the selection with no checks; null is accepted and clears it.
        /// </summary>
        public void SelectCategory(ClaimAssetCategory category)
        {
            SelectedCategory = category;
        }

        /// <summary>
        /// Builds and saves a new category for the claim selected in the claims service. An unknown
        /// or missing assetCategoryId falls back to the default asset category, and if neither
        /// exists in AssetCategories it throws. The name defaults to the asset category's name.
        /// </summary>
        public async Task<ClaimAssetCategory> AddClaimsAssetCategory(Guid? assetCategoryId = default, string name = null)
        {
            AssetCategory category = null;

            if (!_HasFetchedInitialLookupData)
            {
                // Lookup data is loaded first because AssetCategories is empty until
                // RefreshLookupData or its local fallback has run.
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

            // Saved locally first and uploaded when online; it stays New if the upload does not
            // succeed, and UpdateChangedResources retries it.
            var result = await SaveClaimAssetCategory(claimsAssetCategory);

            return result;
        }

        /// <summary>
        /// Returns the highest Order among the category's displayable assets plus one, or 0 when
        /// the category is not in the map, has a null list or has no displayable assets. For Orders
        /// 0, 1 and 4 it returns 5; non-displayable assets are ignored.
        /// </summary>
        public int GetNextNameCounterForCategory(Guid claimAssetCategoryId)
        {
            var highestOrder = -1;

            if (!ClaimCategoryMediaAssetMap.TryGetValue(claimAssetCategoryId, out var items) || items == null)
                return highestOrder + 1;

            var displayableItemsInCateg = items.Where(ma => ma.IsOfDisplayableType());

            // Sorting by Order and taking the last item gives the largest Order.
            if (displayableItemsInCateg.Any()) highestOrder = displayableItemsInCateg.OrderBy(x => x.Order).LastOrDefault().Order;

            return highestOrder + 1;
        }

        /// <summary>
        /// Marks each asset Updated and saves it before contacting the server, so offline edits
        /// survive. Online, one batch metadata call is made. Only a Success with a true payload
        /// resets the statuses; otherwise they stay Updated for UpdateChangedResources to send.
        /// </summary>
        public async Task UpdateMediaAssetsAsync(IList<MediaAsset> items)
        {
            items.ForEach(x => x.TrySetStatus(MediaMetaStatus.Updated));
            await _MediaAssetRepository.InsertOrReplaceAllAsync(items);

            if (!_AppService.Connected)
            {
                _Log.LogDebug($"UpdateMediaAssetsAsync {items?.Count} result status: {ServiceResultStatus.Offline} => no connection");
                return;
            }

            var result = await _MediaServiceClient.UpdateMediaAssetsMetaDataAsync(items);
            if (result.Status == ServiceResultStatus.Success && result.Payload)
            {
                items.ForEach(x => x.ResetStatus());
                await _MediaAssetRepository.InsertOrReplaceAllAsync(items);
            }
        }

        /// <summary>
        /// MediaAssets is a fresh list, so DeleteMediaAsset can remove items from the map while
        /// this loop enumerates them; deletions run one after another.
        /// </summary>
        public async Task ClearAllMediaAssets(bool localOnly = false)
        {
            _Log.LogDebug(nameof(DeleteMediaAssets));
            foreach (var item in MediaAssets)
            {
                await DeleteMediaAsset(item, localOnly);
            }
        }


        /// <summary>
        /// Removes one asset from the map, then from the server unless localOnly. With success or
        /// localOnly, its row and both files are deleted. Otherwise its files are deleted but its
        /// row is kept as Deleted for the next sync, or dropped if it was still New.
        /// </summary>
        public async Task DeleteMediaAsset(MediaAsset item, bool localOnly = false)
        {
            _Log.LogDebug($"DeleteMediaAsset {item} status: {item.Status}");

            var result = new ServiceResult { Status = ServiceResultStatus.Error };
            // HasFlag is checked first, so the XOR below clears the Cover flag rather than setting
            // it; the cover reference is cleared only when this asset is the current cover.
            if (item.PhotoType.HasFlag(PhotoType.Cover))
                if (item.Id == CoverMediaAsset?.Id)
                {
                    CoverMediaAsset = null;
                    item.PhotoType ^= PhotoType.Cover;
                }

            // The asset leaves the map before the server call, so screens stop showing it whatever
            // the server answers.
            if (ClaimCategoryMediaAssetMap.ContainsKey(item.ClaimAssetCategoryId))
            {
                var localItem = ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.FirstOrDefault(x => x.Id == item.Id);
                if (localItem != null) ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId]?.Remove(localItem);
            }

            // With localOnly the result stays Error, but the local-removal branch below still runs
            // because localOnly is part of its condition.
            if (!localOnly)
            {
                if (_AppService.Connected)
                    result = await _MediaServiceClient.DeleteMediaAssetAsync(item.Id);
                else
                    result.Status = ServiceResultStatus.Offline;
            }

            _Log.LogDebug($"DeleteMediaAsset {item} result status: {result?.Status}");
            // Success, or localOnly, removes the item locally. Any other status, a server error
            // included, keeps a Deleted record for later sync.
            if (result.Status == ServiceResultStatus.Success || localOnly)
            {
                // Repeats the map removal by id; if the earlier removal already took the item out,
                // this finds nothing.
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
                // A New asset never reached the server, so its row is simply dropped. Any other
                // asset is kept as Deleted with an empty category id, which hides it from every
                // per-category query, and UpdateChangedResources later calls DeleteMediaAsset on
                // it again.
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

                // The image files are removed even while the server deletion is pending, so only
                // the row remains until the sync finishes.
                await Task.Run(() => { _LocalStorageService.Delete(item.ThumbnailFilename); });
                await Task.Run(() => { _LocalStorageService.Delete(item.FileName); });
            }
        }

        /// <summary>
        /// Batch form of DeleteMediaAsset with the same outcome per asset: map removal first, then
        /// server deletes run concurrently, then each asset is removed locally or kept as Deleted
        /// according to its own result.
        /// </summary>
        public async Task DeleteMediaAssets(IReadOnlyCollection<MediaAsset> mediaAssets, bool localOnly = false)
        {
            _Log.LogDebug($"{nameof(DeleteMediaAssets)}: {mediaAssets.Count} media asset(s).");
            Console.WriteLine($"CUSTOM LOG: DELETING MEDIA ASSETS {mediaAssets.Count}");

            if (!mediaAssets.Any())
                return;

            // Every asset starts with an Error result, which is what the localOnly case keeps.
            var resultList = mediaAssets.Select(ma => new KeyValuePair<Guid, ServiceResult>(ma.Id, ServiceResult.Error())).ToList();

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

            // When localOnly is true each asset keeps its Error result, and the loop below removes
            // it locally.
            if (!localOnly)
            {
                if (_AppService.Connected)
                {
                    // One DeleteMediaAssetAsync task per asset, all started before WhenAll awaits
                    // them, so the requests overlap.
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
                    // Offline results send every asset that was not New to the keep-as-Deleted
                    // branch.
                    resultList = mediaAssets.Select(ma => new KeyValuePair<Guid, ServiceResult>(ma.Id, ServiceResult.Offline()))
                        .ToList();
                }
            }

            foreach (var result in resultList)
            {
                _Log.LogDebug($"{nameof(DeleteMediaAssets)}: {result.Key} result status: {result.Value.Status}");
                // Each result is matched back to its asset by id; an id missing from the input is
                // skipped.
                var mediaAsset = mediaAssets.FirstOrDefault(ma => ma.Id == result.Key);
                if (mediaAsset != null)
                {
                    // As in DeleteMediaAsset, an Error result from the server goes to the
                    // keep-as-Deleted branch; with localOnly the asset is removed locally.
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

        /// <summary>
        /// Renaming sets the status back to New so the next UpdateChangedResources pass uploads the
        /// new name through UpdateAssetCategory; an unknown id does nothing.
        /// </summary>
        public async Task RenameClaimAssetCategory(Guid claimAssetCategoryId, string newName)
        {
            var claimAssetCategory = await _ClaimAssetCategoryRepository
                .FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId)
                .ConfigureAwait(false);

            if (claimAssetCategory != null)
            {
                claimAssetCategory.Name = newName;
                claimAssetCategory.Status = ClaimAssetCategoryStatus.New;

                await _ClaimAssetCategoryRepository.SaveAsync(claimAssetCategory);
            }
        }

        /// <summary>
        /// Moves the category's assets into the same claim's default category, then marks the
        /// category Deleted; the server deletion happens in UpdateChangedResources. Assets keep
        /// their relative order and are appended after the default category's current highest
        /// Order.
        /// </summary>
        public async Task DeleteClaimAssetCategory(Guid claimAssetCategoryId)
        {
            var claimAssetCategoryToDelete = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(s => s.Id == claimAssetCategoryId);

            if (claimAssetCategoryToDelete != null)
            {
                var mediaAssets = await _MediaAssetRepository.WhereAsync(s => s.ClaimAssetCategoryId == claimAssetCategoryToDelete.Id);
                // Sorting by Order first keeps the moved assets in their old sequence when new
                // Orders are given out below.
                var sortedMediaAssetsToUpdate = mediaAssets.OrderBy(mediaAsset => mediaAsset.Order).ToList();

                var defaultClaimAssetCategory = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(x =>
                    x.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID
                    && x.ClaimId == claimAssetCategoryToDelete.ClaimId);


                // The start value comes from the in-memory map. For example, with a highest
                // displayable Order of 4 in the default category, two moved assets with Orders 0
                // and 1 become 5 and 6.
                var order = GetNextNameCounterForCategory(defaultClaimAssetCategory.Id);
                foreach (var mediaAsset in sortedMediaAssetsToUpdate)
                {
                    mediaAsset.ClaimAssetCategoryId = defaultClaimAssetCategory.Id;
                    mediaAsset.Order = order++;
                    // Migrated assets go through HandleUpdatedMediaAsset during sync, which sends
                    // their new category to the server. Only repository rows change here; the
                    // in-memory map is rebuilt by Initialize or UpdateMediaAssetAsync with
                    // refreshUI.
                    mediaAsset.TrySetStatus(MediaMetaStatus.Migrated);
                    await _MediaAssetRepository.SaveAsync(mediaAsset);
                }

                // The row is kept with Deleted status, so Initialize's query hides it while the
                // server delete is pending.
                claimAssetCategoryToDelete.Status = ClaimAssetCategoryStatus.Deleted;
                await _ClaimAssetCategoryRepository.SaveAsync(claimAssetCategoryToDelete);
            }
        }

        public async Task<ClaimAssetCategory?> GetClaimAssetCategoryByIdAsync(Guid claimAssetCategoryId)
        {
            var item = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(claimAssetCategory => claimAssetCategory.Id == claimAssetCategoryId);
            return item;
        }

        /// <summary>
        /// Null returns without an event. With no thumbnail name, it is regenerated from the full
        /// image. If the thumbnail is stored locally, Loaded is raised. Otherwise it is downloaded
        /// when online and stored encrypted (Loaded), or regenerated when the server has no data;
        /// offline returns with no event.
        /// </summary>
        public async Task GetThumbnailForMediaAsset(MediaAsset item)
        {
            if (item == null)
            {
                return;
            }

            _Log.LogDebug($"GetThumbnail for item: {item.Id} file: {item.Name}");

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


                // The thumbnail is requested under the asset's category id and its own type.
                var result = await _MediaServiceClient.DownloadMediaAssetAsync(item.ClaimAssetCategoryId, item.ThumbnailFilename, item.Type);
                if (result.Status != ServiceResultStatus.Success)
                {
                    _Log.LogDebug($"GetThumbnail. Read cloud data error: {result.Status} / {result.Message}.");
                    // A failed download raises NotLoaded and nothing is stored, so the next call
                    // tries the download again.
                    MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded, false));
                }

                else if (result.Payload == null || result.Payload.Length == 0)
                {
                    // Data is missing.
                    _Log.LogDebug($"GetThumbnail. No data from the cloud. Need regenerate.");

                    await GenerateThumbnailForMediaAsset(item).ConfigureAwait(false);
                }
                else
                {
                    byte[] payload = result.Payload;

                    // Encrypt the received data and store it to the device local storage
                    var (key, iv) = _EncryptionKeyProvider.KeyPair;
                    // Stored encrypted like every other local media file so GetFileDataHelper can
                    // decrypt it later.
                    var encryptedData = CryptoHelper.EncryptData(payload, key, iv);

                    _LocalStorageService.PutData(item.ThumbnailFilename, encryptedData);

                    MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.Loaded, false));
                }
            }
            else
            {
                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.Loaded, false));
            }
        }

        /// <summary>
        /// Fetches thumbnails one at a time for the given assets, or for all current assets when
        /// none are given; a call made while a pass is running returns at once.
        /// </summary>
        public async Task GetThumbnails(IEnumerable<MediaAsset> items = null)
        {
            if (_ThumbnailsFetchingInProgress)
            {
                _Log.LogDebug($"GetThumbnails already started!");
                return;
            }

            _ThumbnailsFetchingInProgress = true;

            _Log.LogDebug($"GetThumbnails for {MediaAssets?.Count} count started!");

            try
            {
                foreach (var mediaAsset in items ?? MediaAssets)
                {
                    await GetThumbnailForMediaAsset(mediaAsset);
                }
            }
            finally
            {
                // Cleared even when a thumbnail fetch throws, so later calls are not skipped.
                _ThumbnailsFetchingInProgress = false;
            }
        }

        /// <summary>
        /// Returns null when the name is empty, the stored data is missing or empty, or decryption
        /// fails or yields nothing.
        /// </summary>
        public byte[] GetDecryptedFileData(string fileName)
        {
            return GetFileDataHelper(fileName, true);
        }

        /// <summary>
        /// The publishers' handler lists reference this instance, so the finalizer cannot run while
        /// they are still reachable.
        /// </summary>
        ~MediaService()
        {
            _UserService.UserChanged -= OnUserChanged;
            _AppService.ConnectivityChanged -= OnConnectivityChanged;
        }

        /// <summary>
        /// Static, so shared by every MediaService instance: _Mutex is taken by
        /// UpdateChangedResources and HasAnyToSync, _MigrationMutex by migration, and _LockObject
        /// guards the image cache in RetrieveCachedBytes.
        /// </summary>
        protected static readonly SemaphoreSlim _Mutex = new(1, 1);
        protected static readonly SemaphoreSlim _MigrationMutex = new(1, 1);
        private static readonly Object _LockObject = new();

        /// <summary>
        /// Used for Updated and Migrated assets during sync. A missing thumbnail is regenerated
        /// first, and that sends the file and thumbnail; otherwise only metadata is sent by
        /// UpdateMediaAssetAsync.
        /// </summary>
        private async Task HandleUpdatedMediaAsset(MediaAsset item)
        {
            var dataChanged = false;
            if (string.IsNullOrEmpty(item.ThumbnailFilename))
            {
                dataChanged = true;
                await GenerateThumbnailForMediaAsset(item);
            }
            await UpdateMediaAssetAsync(item, dataChanged, false);
        }

        /// <summary>
        /// Saves the category locally, uploads it when online, and on Success marks it Uploaded and
        /// saves again; otherwise it stays in its current status for UpdateAssetCategory to retry.
        /// It is then added to ClaimAssetCategoriesForCurrentClaim if not already there. Null
        /// returns null.
        /// </summary>
        private async Task<ClaimAssetCategory> SaveClaimAssetCategory(ClaimAssetCategory claimsAssetCategory)
        {
            if (claimsAssetCategory == null)
            {
                return default;
            }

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

        /// <summary>
        /// Finds the claim's default category locally. If it is missing and the app is online, it
        /// takes it from the server's list and stores that list's custom categories. If still
        /// missing, it creates one through AddClaimsAssetCategory for the claim selected in the
        /// claims service. The result is recorded in DefaultClaimAssetCategoryId.
        /// </summary>
        private async Task<ClaimAssetCategory?> GetOrCreateDefaultCategoryForClaim(Guid claimId)
        {
            var defaultClaimAssetCategory = await _ClaimAssetCategoryRepository.FirstOrDefaultAsync(c => c.ClaimId == claimId && c.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);
            if (defaultClaimAssetCategory == null && _AppService.Connected)
            {
                var assetCategoriesResult = await _MediaServiceClient.GetClaimAssetCategories(claimId);
                if (assetCategoriesResult.Status == ServiceResultStatus.Success && assetCategoriesResult.Payload != null && assetCategoriesResult.Payload.Any())
                {
                    defaultClaimAssetCategory = assetCategoriesResult.Payload.FirstOrDefault(cat => cat.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);
                    await SaveServerCustomClaimAssetCategories(assetCategoriesResult.Payload, claimId);
                }
            }

            if (defaultClaimAssetCategory == null)
            {
                defaultClaimAssetCategory = await AddClaimsAssetCategory(null, null);
            }

            // A null status is treated as already on the server and saved as Uploaded.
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

            DefaultClaimAssetCategoryId = defaultClaimAssetCategory.Id;
            return defaultClaimAssetCategory;
        }

        /// <summary>
        /// Writes the server's non-default categories over the local rows for the claim. A category
        /// already Deleted locally stays Deleted, so a refresh cannot undo a pending deletion; the
        /// rest become Uploaded. An input with only default categories writes nothing.
        /// </summary>
        private async Task SaveServerCustomClaimAssetCategories(IEnumerable<ClaimAssetCategory> claimAssetCategories, Guid claimId)
        {
            var remoteClaimAssetCategories = claimAssetCategories.Where(x => x.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ToList();
            if (remoteClaimAssetCategories.Any())
            {
                var nonDefaultClaimAssetCategories = await _ClaimAssetCategoryRepository.WhereAsync(x => x.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID && x.ClaimId == claimId);
                foreach (var remoteClaimAssetCategory in remoteClaimAssetCategories)
                {
                    var claimAssetCategoryFromLocalStorage = nonDefaultClaimAssetCategories.FirstOrDefault(x => x.Id == remoteClaimAssetCategory.Id);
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

        /// <summary>
        /// Connectivity changes only schedule the debounced refresh; RefreshMediaAssets itself
        /// checks whether the app is online.
        /// </summary>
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

        /// <summary>
        /// Each call goes through the shared debouncer with the same 2000 ms delay and the same
        /// target.
        /// </summary>
        private void RefreshMediaAssetsWithDebounce()
        {
            _refreshDebouncer.Debounce(2000, RefreshMediaAssets);
        }

        /// <summary>
        /// Does nothing offline or without an authenticated user. Otherwise a background task loads
        /// lookup data once if needed, then runs UpdateChangedResources only when HasAnyToSync
        /// finds pending assets.
        /// </summary>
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
            }, taskName: $"RefreshMediaAssets");
        }

        /// <summary>
        /// Online with an authenticated user, a server Success saves each category, replaces
        /// AssetCategories and sets the fetched flag. An Offline status falls back to the local
        /// table. Any other status leaves AssetCategories as it was. Offline or unauthenticated
        /// reads the local table.
        /// </summary>
        private async Task RefreshLookupData()
        {
            if (_AppService.Connected &&
                _UserService.User is { Authenticated: true })
            {
                var apiResult = await _MediaServiceClient.GetAssetCategories();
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

        /// <summary>
        /// Replaces AssetCategories with the stored rows but does not set the fetched flag, so the
        /// server fetch is tried again later.
        /// </summary>
        private async Task RefreshLookupDataLocally()
        {
            var assetCategories = await _AssetCategoryRepository.GetAllAsync();
            AssetCategories = assetCategories;
        }

        /// <summary>
        /// Sends a New category to the server; on Success it becomes Uploaded. The row is saved in
        /// every case, so an offline or failed call leaves it New for the next pass.
        /// </summary>
        private async Task UpdateAssetCategory(ClaimAssetCategory? item)
        {
            _Log.LogDebug($"UpdateAssetCategory {item} status: {item?.Status}");

            var result = new ServiceResult<ClaimAssetCategory>
            {
                Status = ServiceResultStatus.Error
            };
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

        /// <summary>
        /// The local row is removed only after the server confirms; offline or on failure it stays
        /// Deleted and is tried again on the next sync.
        /// </summary>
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
            if (result!.Status == ServiceResultStatus.Success)
            {
                await _ClaimAssetCategoryRepository.DeleteAsync(item!);
            }
        }

        /// <summary>
        /// What the last HasAnyToSync pass found waiting: the number of assets in each status.
        /// </summary>
        private string MediaSummary { get; set; }

        /// <summary>
        /// Counts assets per status in order of first appearance; for example two New and one
        /// Migrated give "New: 2, Migrated: 1", and an empty input gives an empty string.
        /// </summary>
        private static string GetMediaSummary(IEnumerable<MediaAsset> assets) =>
            string.Join(", ", assets.GroupBy(media => media.Status).Select(group => $"{group.Key}: {group.Count()}"));

        /// <summary>
        /// Returns false offline. Otherwise, on the thread pool and under _Mutex, it looks for
        /// assets with a file name whose status is not Deleted, Updated, Current or Progressive. It
        /// drops those blocked by a report submission and returns true if any are left. Deleted and
        /// Updated rows alone therefore do not start the background sync.
        /// </summary>
        private async Task<bool> HasAnyToSync()
        {
            // Busy codeflow because updates of MediaAssets are wiped out if not done after GetIcon or PutIcon
            // Lock it with a token now, since other things run in background and may become availlable to run during the Update process.
            if (!_AppService.Connected)
            {
                return false;
            }

            return await Task.Run(async () =>
            {
                var result = false;
                // The handle is disposed when the lambda returns, so the mutex is free again
                // before RefreshMediaAssets calls UpdateChangedResources, which waits on the same
                // semaphore.
                using var _ = await _Mutex.LockAsyncWithTimeout("media_service_mutex");
                _Log.LogDebug("HasAnyToSync - mutex awaited");

                while (true) // Policy based retries, do not use while is C# 'best practise' (but okay IMO)
                {
                    try
                    {
                        _Log.LogDebug("HasAnyToSync - start checking for changes");
                        var list = await _MediaAssetRepository
                            .WhereAsync(media => !string.IsNullOrEmpty(media.FileName) &&
                                media.Status != MediaMetaStatus.Deleted &&
                                media.Status != MediaMetaStatus.Updated &&
                                media.Status != MediaMetaStatus.Current &&
                                media.Status != MediaMetaStatus.Progressive);

                        var filteredList = (await FilterUpdatableMediaAssetsAsync(list)).ToArray();
                        if (filteredList.Length != 0)
                        {
                            // The count of Incoming assets is only logged; it does not change the
                            // result.
                            var incomingLength = filteredList.Where(media => media.Status == MediaMetaStatus.Incoming).Select(media => media.FileName).Count();
                            _Log.LogDebug($"HasAnyToSync media assets {filteredList.Length} incoming media assets {incomingLength}");
                            result = true;
                        }

                        // Stores the per-status counts of what was found, including an empty
                        // summary when nothing is pending.
                        MediaSummary = GetMediaSummary(filteredList);

                        _Log.LogDebug("HasAnyToSync - done checking for changes");
                        break;
                    }
                    catch (SQLite.SQLiteException sqliteEx) when (sqliteEx.Result == SQLite.SQLite3.Result.Busy)
                    {
                        // A busy database is retried after a random 2 to 5 second wait for as long
                        // as it stays busy; any other exception ends the loop with false.
                        await Task.Delay(Random.Shared.Next(2000, 5000));
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"Exception {ex.Message}");
                        Debug.WriteLine($"Type {ex.GetType()}");
                        Debug.WriteLine($"StackTrace {ex.StackTrace}");
                        _Log.LogError(ex, $"Exception state message: {ex.Message}");
                        break;
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Rebuilds a thumbnail from the full image, downloading the image first if it is not
        /// stored locally. With no file name, NotLoaded is raised. If the download fails,
        /// SaveLargePhoto still runs the callback, so the helper raises NotLoaded as well as this
        /// method.
        /// </summary>
        private async Task GenerateThumbnailForMediaAsset(MediaAsset item)
        {
            _Log.LogDebug($"GenerateThumbnail for item {item?.Name}/{item?.Id} has been started.");
            if (string.IsNullOrEmpty(item!.FileName))
            {
                _Log.LogDebug($"GenerateThumbnail fatal error. Item doesn't have filename!");
                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded));
                return;
            }

            if (!_LocalStorageService.Exists(item.FileName))
            {
                // The thumbnail is built inside the completion callback, which SaveLargePhoto runs
                // after the downloaded image has been stored.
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

        /// <summary>
        /// Decrypts the full image, resizes it to thumbnail size, stores it encrypted, and marks
        /// the asset Updated. It then uploads both images unless localOnly. MediaAssetUpdated is
        /// raised from finally on every path after the data check: Loaded only when the save
        /// succeeded, otherwise NotLoaded.
        /// </summary>
        private async Task GenerateThumbnailForMediaAssetHelper(MediaAsset item, bool localOnly = false)
        {
            var data = GetFileDataHelper(item.FileName, true);
            if (data == default)
            {
                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, MediaLoadingStatus.NotLoaded));
                return;
            }
            var isUpdateSuccessful = false;
            try
            {
                var (key, iv) = _EncryptionKeyProvider.KeyPair;

                // Same "-thumb" suffix that AddPhoto uses, so a regenerated thumbnail overwrites
                // the same storage key.
                var thumbnailFilename = item.FileName + "-thumb";
                var resizedImageData = _ImageResizerService.ResizeImage(data, ThumbHeight, ThumbHeight);
                var thumbData = CryptoHelper.EncryptData(resizedImageData, key, iv);
                _LocalStorageService.PutData(thumbnailFilename, thumbData);
                item.ThumbnailFilename = thumbnailFilename;
                item.TrySetStatus(MediaMetaStatus.Updated);

                if (!localOnly)
                {
                    // The server gets the decrypted full image and the unencrypted thumbnail;
                    // encrypted bytes are only kept locally.
                    var result = await _MediaServiceClient.UpdateMediaAssetAsync(item, data, resizedImageData);
                    if (result.Status == ServiceResultStatus.Success)
                    {
                        item.ResetStatus();
                        await _MediaAssetRepository.SaveAsync(item);
                        isUpdateSuccessful = true;
                    }
                    else
                    {
                        _Log.LogDebug($"GenerateThumbnailHelper fatal error. UpdateMediaAssetAsync failed with result: {result.Message}.");
                        // A failed upload returns without saving the row, though the thumbnail
                        // file is already stored; the finally block still reports NotLoaded.
                        return;
                    }
                }
                else
                {
                    await _MediaAssetRepository.SaveAsync(item);
                    isUpdateSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                _Log.LogDebugException("MediaService", "GenerateThumbnailHelper fatal error", ex, nameof(GenerateThumbnailForMediaAssetHelper));
            }
            finally
            {
                MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, (isUpdateSuccessful) ? MediaLoadingStatus.Loaded : MediaLoadingStatus.NotLoaded));
            }
        }

        /// <summary>
        /// Reads a stored file and by default decrypts it. Null is returned for an empty name,
        /// missing or empty stored data, a decryption exception, or empty decrypted data. With
        /// decryptFile false the encrypted bytes are returned as stored.
        /// </summary>
        private byte[]? GetFileDataHelper(string fileName, bool decryptFile = true)
        {
            if(string.IsNullOrEmpty(fileName))
            {
                _Log.LogDebug($"GetFileDataHelper error. Empty or null file name.");
                return default;
            }

            var result = _LocalStorageService.GetData(fileName);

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
                    var (key, iv) = _EncryptionKeyProvider.KeyPair;
                    raw = CryptoHelper.DecryptData(result, key, iv);
                }
                catch (Exception ex)
                {
                    _Log.LogException("MediaService", "GetFileDataHelper fatal error. Can't decrypt image data", ex, nameof(GetFileDataHelper));
                    return default;
                }

                if (raw == default || raw.Length == 0)
                {
                    _Log.LogDebug($"GetFileDataHelper error. LocalStorage doesn't have filedata after decryption. Need to re-download.");
                    return default;
                }

                return raw;
            }

            return result;
        }

        /// <summary>
        /// Removes assets whose category belongs to a claim that has a report submission in
        /// progress. Assets whose category is not found in the repository are kept, and an empty
        /// input is returned as is.
        /// </summary>
        private async Task<IReadOnlyCollection<MediaAsset>> FilterUpdatableMediaAssetsAsync(IReadOnlyCollection<MediaAsset> mediaAssets)
        {
            if (!mediaAssets.Any())
            {
                return mediaAssets;
            }

            var claimAssetCategoryIds = mediaAssets.Select((MediaAsset mediaAsset) => mediaAsset.ClaimAssetCategoryId);
            var claimAssetCategories = await _ClaimAssetCategoryRepository.WhereAsync((ClaimAssetCategory category) => claimAssetCategoryIds.Contains(category.Id));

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
            // Connectivity is read once, so the whole call follows the state at its start.
            var connected = _AppService.Connected;

            var key = GenerateKey(url);

            // Cached bytes are returned when offline, even if expired, or when not yet expired.
            // Offline with no usable entry returns null. An expired entry is deleted when online
            // before the download.
            lock (_LockObject)
            {
                var res = _LocalStorageService.Get<CacheImageData>(key);

                if (res?.Bytes != null)
                {
                    if (!connected || DateTime.UtcNow < res.ExpirationDate)
                    {
                        return res.Bytes;
                    }
                }

                if (!connected)
                {
                    return null;
                }

                if (res != null)
                {
                    _LocalStorageService.Delete(key);
                }
            }
            // The download runs outside the lock because C# does not allow await inside a lock
            // block; the lock is taken again for the write.
            try
            {
                var result = await _MediaServiceClient.RetrieveIcon(url, publicUrl);
                // Only a successful, non-null download is cached, and never under the bare prefix
                // key shared by empty URLs and hashing failures.
                if (result.Status == ServiceResultStatus.Success && result.Payload != null && key != _KEY_BASE)
                {
                    lock (_LockObject)
                    {
                        // Another caller may have stored the same URL while this one was
                        // downloading; its entry wins and is returned instead of being
                        // overwritten.
                        var exist = _LocalStorageService.Get<CacheImageData>(key);

                        if (exist?.Bytes != null)
                        {
                            return exist.Bytes;
                        }

                        // With the default cacheDays of 10, an entry written now is served online
                        // until ten days from now, and offline after that too.
                        var item = new CacheImageData
                        {
                            Url = url,
                            ExpirationDate = DateTime.UtcNow.AddDays(cacheDays),
                            Bytes = result.Payload
                        };
                        _LocalStorageService.Put(key, item);
                    }
                }

                // The payload is returned even when the status was not Success, so the caller may
                // get null or whatever the client put there.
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
            // An empty or null URL maps to the bare prefix, which RetrieveCachedBytes never writes
            // to.
            if (string.IsNullOrEmpty(url))
            {
                return _KEY_BASE;

            }

            try
            {
                // SHA-256 of the UTF-8 URL gives 32 bytes, which Base64 turns into 44 characters
                // after the prefix, so every non-empty URL gets a fixed-length key.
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
        /// The value stored per cache key; ExpirationDate is compared with DateTime.UtcNow, so it
        /// is set in UTC.
        /// </summary>
        public sealed class CacheImageData
        {
            public string Url { get; set; }
            public DateTime ExpirationDate { get; set; }
            public byte[] Bytes { get; set; }
        }

        /// <summary>
        /// False while a sync is running. Also false when any pending asset is blocked by a report
        /// submission: with three pending and one blocked, the counts differ and nothing syncs.
        /// Otherwise true if any category is not Uploaded or any asset is pending.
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
            if (localAssets.Any() && localAssets.Count != localUpdateableAssets.Count)
            {
                return false;
            }

            var hasCategoriesNotUploaded = await _ClaimAssetCategoryRepository.AnyAsync(
                x => x.Status != ClaimAssetCategoryStatus.Uploaded
            );

            return hasCategoriesNotUploaded || localUpdateableAssets.Any();
        }

        /// <summary>
        /// Loads a claim's media. If not yet initialised, it refreshes lookup data and sets up the
        /// default category and migration. It then reloads the claim's categories, syncs assets
        /// with the server when online, rebuilds the map and cover from the repository, records the
        /// claim id and schedules a refresh.
        /// </summary>
        public async Task Initialize(Guid claimId, bool refreshCategory = false)
        {
            _Log.LogInformation("Initialize: Media service initialization.");

            // Compares against the claim selected in the claims service, not the claimId argument,
            // to decide whether the cached state belongs to another claim.
            if ((SelectedCategory == null) || (SelectedCategory.ClaimId != _ClaimService.SelectedClaim.Id))
            {
                _Log.LogDebug($"Wrong selected category. (Asset Category Id: {SelectedCategory?.AssetCategoryId})");
                _IsMigrated = false;
                _IsInitialized = false;
            }

            if (!_IsInitialized)
            {
                _Log.LogInformation("Initialize: Initializing media service.");

                if (!_HasFetchedInitialLookupData || refreshCategory)
                {
                    _Log.LogDebug("Refresh Lookup Data");
                    await RefreshLookupData();
                }

                // Without server lookup data this step is skipped, so no default category is
                // created or selected here and AddPhoto has no category to use.
                if (_HasFetchedInitialLookupData)
                {
                    ClaimAssetCategory? defaultCategory = await GetOrCreateDefaultCategoryForClaim(claimId);
                    SelectCategory(defaultCategory);
                    _Log.LogDebug($"Default category: Id = {defaultCategory?.AssetCategoryId}, Name = {defaultCategory?.Name}.");
                    if (defaultCategory != null)
                    {
                        _Log.LogDebug("Migration and updating claim categories and assets.");
                        bool isInitialized = await MigrateAndUpdateClaimCategoriesAndAssets();
                        // Migration returns true when offline without having run, so the service
                        // counts as initialised and migration is tried again by the next sync.
                        _IsInitialized = isInitialized;

                        if (_IsInitialized)
                        {
                            _Log.LogDebug("Media service is initialized.");
                        }
                    }
                }
            }

            // Keeps categories with a null status as well as every status except Deleted.
            ClaimAssetCategoriesForCurrentClaim = await _ClaimAssetCategoryRepository.WhereAsync((ClaimAssetCategory s) => s.ClaimId == claimId && (s.Status == null || s.Status != null && s.Status != ClaimAssetCategoryStatus.Deleted));
            List<Guid> claimAssetCategoryIds = ClaimAssetCategoriesForCurrentClaim.Select((ClaimAssetCategory claimAssetCategory) => claimAssetCategory.Id).ToList();

            // Online, local assets that are not New and belong to this claim's categories but are
            // absent from the server list are removed locally, except Migrated ones; then the
            // server's assets are written over the local rows. For local A, B and C and a server
            // list of A and C, B is removed locally.
            if (_AppService.Connected)
            {
                _Log.LogInformation("Initialize: Syncing Media assets.");

                ServiceResult<List<MediaAsset>> mediaAssetsResult = await _MediaServiceClient.GetMediaAssetsAsync(ClaimAssetCategoriesForCurrentClaim.Select((ClaimAssetCategory cat) => cat.Id.ToString()).ToList(), true);

                _Log.LogDebug($"GET Media assets request: Status: {mediaAssetsResult.Status}");

                if ((mediaAssetsResult.Status == ServiceResultStatus.Success) && (mediaAssetsResult.Payload != null))
                {
                    _Log.LogDebug("Payload: " + mediaAssetsResult.Payload.Count);
                    // New assets are excluded here, so photos not yet uploaded are never treated
                    // as redundant.
                    List<MediaAsset> localMedia = await _MediaAssetRepository.WhereAsync((MediaAsset m) => m.Status != MediaMetaStatus.New);
                    List<MediaAsset> localMediaForClaim = localMedia.Where((MediaAsset l) => claimAssetCategoryIds.Contains(l.ClaimAssetCategoryId)).ToList();
                    // An empty server list marks every local non-New asset of the claim as
                    // redundant.
                    List<MediaAsset> redundantLocalMedia = (mediaAssetsResult.Payload.Any() ? localMediaForClaim.Where((MediaAsset l) => !mediaAssetsResult.Payload.Select((MediaAsset s) => s.Id).Contains(l.Id)).ToList() : localMediaForClaim);

                    if (redundantLocalMedia.Any())
                    {
                        foreach (MediaAsset asset in redundantLocalMedia)
                        {
                            if (asset.Status != MediaMetaStatus.Migrated)
                            {
                                // localOnly deletion removes row and files without a server call,
                                // because the server already lacks the asset.
                                await DeleteMediaAsset(asset, true);
                            }
                        }
                    }

                    if (mediaAssetsResult.Payload.Any())
                    {
                        await _MediaAssetRepository.InsertOrReplaceAllAsync(mediaAssetsResult.Payload);
                    }
                }
            }
            // The map is rebuilt from the repository after the server merge, so it holds both
            // server assets and local New ones, keyed by each current category.
            ClaimCategoryMediaAssetMap.Clear();
            foreach (ClaimAssetCategory claimAssetCategory in ClaimAssetCategoriesForCurrentClaim)
            {
                ClaimCategoryMediaAssetMap[claimAssetCategory.Id] = await _MediaAssetRepository.WhereAsync((MediaAsset m) => m.ClaimAssetCategoryId == claimAssetCategory.Id);
            }
            CoverMediaAsset = MediaAssets.FirstOrDefault((MediaAsset x) => x.PhotoType.HasFlag(PhotoType.Cover));
            _LastInitialisedClaimId = claimId;
            RefreshMediaAssetsWithDebounce();
        }

        /// <summary>
        /// Runs once per claim until it succeeds. It pulls the server's categories and makes one
        /// server-side default category the local default. It imports that category's assets as
        /// Migrated, and folds any other local default categories into it. Returns true offline
        /// without running, and false when no claim is selected or the server has no default
        /// category.
        /// </summary>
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

            // Only one migration runs at a time across all instances; the semaphore is released in
            // finally on every path, including the early returns.
            await _MigrationMutex.WaitAsync();

            claimId = _ClaimService.SelectedClaim.Id ?? Guid.Empty;

            try
            {
                if (_AppService.Connected)
                {
                    var categoriesResult = await _MediaServiceClient.GetClaimAssetCategories(claimId);
                    _Log.LogDebug($"Get claim asset categories request: {categoriesResult?.Status}, {categoriesResult?.Payload}");

                    if (categoriesResult.Status == ServiceResultStatus.Success && categoriesResult.Payload != null && categoriesResult.Payload.Any())
                    {
                        _Log.LogDebug($"Save server custom claim asset categories locally.");
                        await SaveServerCustomClaimAssetCategories(categoriesResult.Payload, claimId);

                        var cloudClaimAssetCategories = categoriesResult.Payload.Where(cat => cat.AssetCategoryId == AppConstants.DEFAULT_ASSET_CATEGORY_ID);

                        // Returning here leaves result false, so the finally block sets
                        // _IsMigrated to false and a later call tries again.
                        if (!cloudClaimAssetCategories.Any())
                        {
                            // If cloud default claim category absent - quit.
                            return false;
                        }

                        // The cloud default category takes the name of the global default asset
                        // category from the lookup data.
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
                                // A local default matching the only cloud default means nothing
                                // needs importing; result is set first so the finally block
                                // records the migration as done.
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

                        // Asks for the assets of every cloud default category in one request.
                        var assetsResult = await _MediaServiceClient.GetMediaAssetsAsync(cloudClaimAssetCategories.Select(cat => cat.Id.ToString()).ToList(), true);
                        _Log.LogDebug($"Get media asset request: {assetsResult?.Status}, {assetsResult?.Payload}");

                        // Save assets
                        if (assetsResult.Status == ServiceResultStatus.Success &&
                            assetsResult.Payload?.Any() == true)
                        {
                            // Imported assets are marked Migrated, which Initialize keeps out of
                            // its redundant-asset deletion and UpdateChangedResources sends
                            // through HandleUpdatedMediaAsset.
                            assetsResult.Payload.ForEach(m => m.Status = MediaMetaStatus.Migrated);
                            await _MediaAssetRepository.InsertOrReplaceAllAsync(assetsResult.Payload);
                        }
                        else
                        {
                            _Log.LogDebug($"Migration. Couldn't load items from the cloud. Status: {assetsResult.Status} / {assetsResult.Message}");
                        }

                        var cloudClaimAssetCategoriesList = cloudClaimAssetCategories.Where(c => c.AssetCategoryId != AppConstants.DEFAULT_ASSET_CATEGORY_ID).ToList();
                        if (cloudClaimAssetCategoriesList.Any())
                        {
                            cloudClaimAssetCategoriesList.ForEach(c => c.Status = ClaimAssetCategoryStatus.Deleted);

                            _Log.LogDebug($"Save all asset categories locally.");
                            await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(cloudClaimAssetCategoriesList).ConfigureAwait(false);
                        }

                        // Any other local default category for this claim that is not Deleted is
                        // merged into the chosen cloud default below.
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
                                // Only assets present in the in-memory map are moved; they are
                                // pointed at the chosen cloud default before the old categories
                                // are marked Deleted.
                                localDefaultClaimMediaAssetsList.ForEach(anAsset => anAsset.ClaimAssetCategory = cloudDefaultAssetCategory);

                                _Log.LogDebug($"Save all asset categories locally.");
                                await _MediaAssetRepository.InsertOrReplaceAllAsync(localDefaultClaimMediaAssetsList);
                            }

                            // The old default categories stay as Deleted rows so
                            // UpdateChangedResources deletes them on the server.
                            localDefaultClaimAssetCategoriesList.ForEach(c => c.Status = ClaimAssetCategoryStatus.Deleted);

                            _Log.LogDebug($"Save all asset categories locally.");
                            await _ClaimAssetCategoryRepository.InsertOrReplaceAllAsync(localDefaultClaimAssetCategoriesList).ConfigureAwait(false);
                        }
                    }

                    // Also reached when the server returns no categories or an error, so migration
                    // counts as done in that case.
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
                // A failed or exception-ended migration leaves _IsMigrated false and is retried on
                // the next call.
                _IsMigrated = result;
                _Log.LogDebug($"Migration. Done with result: {result}");
            }

            return result;
        }

        #region Public Methods
        /// <summary>
        /// Update changed local resources.
        /// Changed resources(media, claim asset categories and claim asset(s)) will be synced with the maui backend.
        /// Before updating all changed resources, it will migrate all v1 updates because there were some changes in the model/database.
        /// </summary>
        public async Task<ServiceResult> UpdateChangedResources()
        {
            _Log.LogDebug("Update changed resources.");

            // Returns Error without taking the mutex when there is no authenticated user.
            if (_UserService.User == null || _UserService.User.Authenticated == false)
            {
                _Log.LogDebug($"User or Auth error: User:{_UserService?.User?.Name} isAuth: {_UserService?.User?.Authenticated}");

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = "Authentication failed"
                };
            }

            // Waits without a timeout, so only one sync pass runs at a time across all instances,
            // and HasAnyToSync is held off until it ends.
            await _Mutex.WaitAsync();

            _IsChangedResourcesSyncing = true;

            _Log.LogInformation("UpdateChangedResources: Start updating changed media resources.");

            try
            {
                #region Migrate and update claim categories and assets from v1

                // Migration runs before any upload so imported and merged rows are part of this
                // pass.
                _Log.LogDebug("Migrate and update claim categories and assets.");

                await MigrateAndUpdateClaimCategoriesAndAssets();

                #endregion

                #region Claim Asset Categories Update

                _Log.LogDebug("Update NEW claim asset categories.");

                var assetCategoriesWithNewStatus = await _ClaimAssetCategoryRepository.WhereAsync(s => s.Status != null
                    && s.Status == ClaimAssetCategoryStatus.New);

                // Each UpdateAssetCategory call starts as WhenAll enumerates the sequence, so all
                // New categories are sent concurrently and before any asset work.
                var updateAssetCategoryTaskList = assetCategoriesWithNewStatus.Select(UpdateAssetCategory);

                await Task.WhenAll(updateAssetCategoryTaskList);

                #endregion

                #region Claim Asset Updates

                _Log.LogDebug("Update claim asset categories that have status != NONE.");

                var updatedMediaAssets =
                    await _MediaAssetRepository.WhereAsync(s => s.Status != MediaMetaStatus.None);

                // Assets under a claim whose report submission is in progress are left untouched
                // for this pass.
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
                    // Statuses not listed here, such as SyncRequired or Incoming, fall through and
                    // are not sent in this pass.
                    switch (item.Status)
                    {
                        case MediaMetaStatus.New:
                        case MediaMetaStatus.Rotated:
                            // New and Rotated assets send their file and thumbnail, not only
                            // metadata.
                            newOrRotatedMediaAssetsToUpdate.Add(UpdateMediaAssetAsync(item, dataChanged: true, refreshUI: false));
                            break;
                        case MediaMetaStatus.Updated:
                            updatableMediaAssetsToHandle.Add(HandleUpdatedMediaAsset(item));
                            break;
                        case MediaMetaStatus.Migrated:
                            updatableMediaAssetsToHandle.Add(HandleUpdatedMediaAsset(item));
                            break;
                        case MediaMetaStatus.Deleted:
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
                // The analytics service is optional; when it is not registered the exception is
                // only logged.
                var appInsights = App.ServiceProvider.GetService<IAppInsightsService>();

                _Log.LogException("MediaService", "Exception Updating changed resources.", ex,
                     nameof(UpdateChangedResources));

                if (appInsights is not null)
                {
                    appInsights.RecordException(ex, $"UpdateChangedResources exception: {ex.Message}");
                }

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Failure
                };
            }
            finally
            {
                // Runs on success, failure and exception alike, so the flag and mutex are always
                // given back.
                _IsChangedResourcesSyncing = false;

                _Mutex.Release();
            }
        }
        #endregion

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

            // An asset still New after the TrySetStatus call is handled as a create below, and its
            // file data is sent regardless of the dataChanged argument.
            if (item.Status == MediaMetaStatus.New)
            {
                /* Only mark data as changed if this is a new media item since new items have extra meta-data that needs to be sent regardless of whether the file has changed or not. */
                dataChanged = true;
            }

            _Log.LogDebug($"UpdateMediaAsset {item} status: {item.Status}");

            // The row is saved before any network call so the pending status survives an offline
            // or failed upload.
            await _MediaAssetRepository.SaveAsync(item);

            ServiceResult<MediaAsset> result = new()
            {
                Status = ServiceResultStatus.Failure
            };

            // Unlike Initialize, categories with a null status are left out of this reload; the
            // map is rebuilt for the last initialised claim.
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
                    /* IList since ClaimCategoryMediaAssetMap (being a Dictionary) only supports IList as data. */
                    ClaimCategoryMediaAssetMap[claimAssetCategory.Id] =
                        await _MediaAssetRepository.WhereAsync(
                            m => m.ClaimAssetCategoryId == claimAssetCategory.Id).ConfigureAwait(false);
                }
            }

            // Stays NotLoaded when offline; an online attempt ends as Loaded or Error.
            MediaLoadingStatus statusId = MediaLoadingStatus.NotLoaded;
            MediaAsset savedItem = item;

            if (_AppService.Connected)
            {
                if (dataChanged)
                {
                    // Both files are decrypted from local storage; if either is missing nothing is
                    // sent, result stays Failure and the event reports Error.
                    byte[]? image = GetFileDataHelper(item.FileName, true);
                    byte[]? thumbnailImage = GetFileDataHelper(item.ThumbnailFilename, true);

                    if (image != null && thumbnailImage != null)
                    {
                        result = new ServiceResult<MediaAsset>
                        {
                            Status = ServiceResultStatus.Success
                        };

                        // A create counts as done only when the server returns an asset with a
                        // non-empty AdjusterAlias; otherwise the result is Error and the asset
                        // keeps its pending status for a retry.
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
                                            // IndexOf finds the local object in the category list
                                            // so the server copy can take its place in the map.
                                            int index = ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId].IndexOf(item);

                                            if (index != -1)
                                            {
                                                ClaimCategoryMediaAssetMap[item.ClaimAssetCategoryId][index] = ret.Payload;
                                            }
                                        }

                                        // From here the server copy is the one reset and saved
                                        // below.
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
                            // Existing assets send file and thumbnail through an update call
                            // instead of a create.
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
                    // With no data change only metadata is sent, so the stored image files are not
                    // read.
                    result = await _MediaServiceClient.UpdateMediaAssetMetaDataAsync(item);
                }

                _Log.LogInformation($"{nameof(UpdateMediaAssetAsync)}: Update media asset updated: Name = {item.Name} [{item.Id}], result status: = {result?.Status}.");

                // On Success both the local object and the saved copy are reset and saved, which
                // takes the asset out of the next sync pass.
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

            // Raised on every path, offline included, so subscribers always hear the outcome for
            // the asset's original id.
            MediaAssetUpdated?.Invoke(this, new MediaAssetUpdateEventArgs(item.Id, statusId, true));
        }
        #endregion
    }
}
