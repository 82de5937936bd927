/*
 * Submits content inventory sheet items to the claim service client, either directly or by queuing
 * them locally, and starts background synchronization when connectivity or the user session
 * changes. A direct submit first updates any media assets still marked New that the items' three
 * photo fields name. It then posts the items. Only when the result status is Success are the items
 * marked Submitted in the local repository and their media assets deleted. An offline submit only
 * stamps each item as queued for sync and saves it. The constructor subscribes to three external
 * events and Dispose removes those same subscriptions, so the instance keeps receiving them until
 * it is disposed.
 */
using CommunityToolkit.Maui.Converters;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Synchronizers;
using Lightning.MAUI.Services.Contracts;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services
{
    public class ContentInventorySheetService : IContentInventorySheetService, IDisposable
    {
        private readonly IClaimContentInventorySheetServiceClient _claimCisServiceClient;
        private readonly ILogger<ContentInventorySheetService> _logger;
        private readonly IRepository<ContentInventorySheetItem> _cisItemRepository;
        private readonly IContentInventorySheetItemSynchronizer _contentInventorySheetItemSynchronizer;
        private readonly IAppService _appService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IRepository<MediaAsset> _mediaRepository;
        private readonly ILocalStorageService _storageService;
        private readonly IMediaService _mediaService;

        public ContentInventorySheetService(ILogger<ContentInventorySheetService> logger,
            IClaimContentInventorySheetServiceClient claimCISServiceClient,
            IRepository<ContentInventorySheetItem> repository,
            IContentInventorySheetItemSynchronizer synchronizer,
            IAppService appService,
            IAuthenticationService authenticationService,
            IRepository<MediaAsset> mediaRepository,
            ILocalStorageService storageService,
            IMediaService mediaService)
        {
            logger.LogDebug("ContentInventorySheetService: Creating");
            _claimCisServiceClient = claimCISServiceClient;
            _cisItemRepository = repository;
            _contentInventorySheetItemSynchronizer = synchronizer;
            _appService = appService;
            _authenticationService = authenticationService;
            _logger = logger;

            // These handlers are removed again in Dispose; until then the event sources hold
            // delegates that reference this instance and keep calling its handlers.
            _contentInventorySheetItemSynchronizer.SyncStateChanged += CISItemSynchronizerOnSyncStateChanged;
            _appService.ConnectivityChanged += AppServiceOnConnectivityChanged;
            _authenticationService.UserSessionUpdated += AuthenticationServiceOnUserSessionUpdated;
            _mediaRepository = mediaRepository;
            _storageService = storageService;
            _mediaService = mediaService;
        }

        /// <summary>
        /// Re-raised with this service as sender each time the synchronizer reports a state change;
        /// the bool is the synchronizer's new in-progress flag.
        /// </summary>
        public event EventHandler<bool> SyncStateChanged;
        public bool IsSyncInProgress => _contentInventorySheetItemSynchronizer.IsSyncInProgress;

        /// <summary>
        /// Returns the client's result as is for both success and failure statuses. An exception
        /// from building the photo list, media verification, posting or the local updates is logged
        /// and turned into an error result carrying the exception message instead of propagating.
        /// </summary>
        public async Task<ServiceResult> SubmitContentInventorySheetItemsAsync(IReadOnlyCollection<ContentInventorySheetItem> cisItems)
        {
            try
            {
                // Flattens the three photo fields of every item and drops null or empty names,
                // e.g. item A with Photo1 "a.jpg", Photo2 null and Photo3 "", plus item B with
                // Photo1 "b.jpg", gives ["a.jpg", "b.jpg"].
                List<string> photos = cisItems.Select(item => new List<string>() { item.Photo1, item.Photo2, item.Photo3 }).SelectMany(photo => photo).Where(photo => !string.IsNullOrEmpty(photo)).ToList();
                // Runs before posting, so if updating a New media asset throws, nothing is sent to
                // the client.
                await VerifyMediaFilesAsync(photos);
                var result = await _claimCisServiceClient.SubmitContentInventorySheetItemsAsync(cisItems);

                if (result.Status == ServiceResultStatus.Success)
                {
                    _logger.LogInformation($"{nameof(ContentInventorySheetService)}: Successfully posted {cisItems.Count} CIS items to API. Message: {result.Message}");
                    // Local status and media cleanup happen only after a Success status; on any
                    // other status the items keep their current status and their photos stay in
                    // storage.
                    await MarkItemsAsSubmittedAsync(cisItems);
                    // If marking the items throws, the catch below returns an error result even
                    // though the client already reported success.
                    await DeleteMediaFileFromStorageAsync(photos);
                }
                else
                {
                    _logger.LogInformation($"{nameof(ContentInventorySheetService)}: Failed to post {cisItems.Count} CIS items to API. Message: {result.Message}");
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(ContentInventorySheetService)}: Unable to post CIS items");
                return ServiceResult.Error(ex.Message);
            }
        }

        public async Task<bool> SubmitContentInventorySheetItemsOfflineAsync(IReadOnlyCollection<ContentInventorySheetItem> cisItems)
        {
            try
            {
                // True only when the repository reports as many updated rows as items passed in,
                // e.g. 3 items with 2 reported updated gives false; an exception also gives false.
                return (await MarkItemsAsQueuedForSyncAsync(cisItems)) == cisItems.Count;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, $"{nameof(ContentInventorySheetService)}: Unable to mark all CIS items as queued for sync.");
                return false;
            }
        }

        public void Dispose()
        {
            _logger.LogDebug("Dispose: Disposing");
            _contentInventorySheetItemSynchronizer.SyncStateChanged -= CISItemSynchronizerOnSyncStateChanged;
            _appService.ConnectivityChanged -= AppServiceOnConnectivityChanged;
            _authenticationService.UserSessionUpdated -= AuthenticationServiceOnUserSessionUpdated;
        }


        /// <summary>
        /// Statuses are set on the caller's own objects before saving, so those objects show
        /// Submitted even if the repository update then fails.
        /// </summary>
        private async Task MarkItemsAsSubmittedAsync(IReadOnlyCollection<ContentInventorySheetItem> items)
        {
            foreach(var item in items)
            {
                item.ItemStatus = ItemStatus.Submitted;
            }
            await _cisItemRepository.UpdateAllAsync(items);
        }
        /// <summary>
        /// Returns the count reported by UpdateAllAsync, which the offline submit compares with the
        /// item count.
        /// </summary>
        private async Task<int> MarkItemsAsQueuedForSyncAsync(IReadOnlyCollection<ContentInventorySheetItem> items)
        {
            foreach (var item in items)
            {
                item.ItemStatus = ItemStatus.QueuedForSync;
            }

            var result = await _cisItemRepository.UpdateAllAsync(items);
            return result;
        }

        private void AppServiceOnConnectivityChanged(object sender, EventArgs e)
        {
            SynchronizeRecords();
        }

        private void AuthenticationServiceOnUserSessionUpdated(object sender, UserSessionEventArgs e)
        {
            SynchronizeRecords();
        }

        /// <summary>
        /// Does nothing while offline or signed out. Otherwise SynchronizeAll is started on the
        /// thread pool without being awaited, so the event handler returns at once and a failure of
        /// that task is not observed here.
        /// </summary>
        private void SynchronizeRecords()
        {
            if (_appService.Connected && _authenticationService.IsAuthenticated)
            {
                Task.Run(_contentInventorySheetItemSynchronizer.SynchronizeAll);
            }
        }

        private void CISItemSynchronizerOnSyncStateChanged(object sender, bool isSyncInProgress)
        {
            SyncStateChanged?.Invoke(this, isSyncInProgress);
        }

        /// <summary>
        /// An empty list returns before any repository query. Names without a matching media record
        /// are ignored, and matches are passed together to the media service in one call.
        /// </summary>
        private async Task DeleteMediaFileFromStorageAsync(IReadOnlyCollection<string> fileNames)
        {
            if (!fileNames.Any())
            {
                return;
            }

            var assets = await _mediaRepository.WhereAsync(media => fileNames.Contains(media.FileName));
            if (assets.Any())
            {
                await _mediaService.DeleteMediaAssets(assets, false);
            }
        }
        /// <summary>
        /// Only records whose status is New are passed to UpdateMediaAssetAsync, one at a time and
        /// in sequence; records in other states and names without a record are left alone.
        /// </summary>
        private async Task VerifyMediaFilesAsync(IReadOnlyCollection<string> photoNames)
        {
            if (!photoNames.Any())
            {
                return;
            }

            var assets = await _mediaRepository.WhereAsync(media => photoNames.Contains(media.FileName) && media.Status == MediaMetaStatus.New);

            foreach (var asset in assets)
            {
                await _mediaService.UpdateMediaAssetAsync(asset, false, false);
            }
           
        }
    }
}
