/*
 * Sends content inventory sheet items that are queued for sync to the content inventory sheet
 * service, one claim at a time, in batches of up to 20. It then notifies the user of the overall
 * outcome. IsSyncInProgress keeps runs from overlapping and raises SyncStateChanged on each
 * change; SynchronizeAll sets it at the start and clears it in its finally block.
 * SynchronizeItemsAsync reports how many items went through, and SynchronizeAll counts the
 * shortfall as errors.
 */
using System.Linq.Expressions;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Notifications;
using Lightning.MAUI.Core.Repositories;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Synchronizers {
    public class ContentInventorySheetItemSynchronizer : IContentInventorySheetItemSynchronizer {
        /// <summary>
        /// Maximum number of items sent in one SubmitContentInventorySheetItemsAsync call.
        /// </summary>
        private const int SYNC_BATCH_COUNT = 20;

        private readonly INotificationManager _notificationManager;
        private readonly Lazy<IContentInventorySheetService> _contentInventorySheetService;
        private readonly IRepository<ContentInventorySheetItem> _contentInventorySheetRepository;
        private readonly ILogger<ContentInventorySheetItemSynchronizer> _logger;

        /// <summary>
        /// Backing field for IsSyncInProgress; it is written only through the property, so every
        /// real change raises SyncStateChanged.
        /// </summary>
        private bool _isSyncInProgress;
        /// <summary>
        /// Allows one holder at a time; it guards only the check-and-set of the flag, not the sync
        /// itself.
        /// </summary>
        private readonly SemaphoreSlim _lockForSynchronize = new SemaphoreSlim(1, 1);
        public event EventHandler<bool>? SyncStateChanged;
        public bool IsSyncInProgress {
            get => _isSyncInProgress;
            set {
                if (_isSyncInProgress != value) {
                    _isSyncInProgress = value;
                    SyncStateChanged?.Invoke(this, value);
                }
            }
        }

        public ContentInventorySheetItemSynchronizer(
            ILogger<ContentInventorySheetItemSynchronizer> logger,
            INotificationManager notificationManager,
            IRepository<ContentInventorySheetItem> repository) {
            _notificationManager = notificationManager;
            // Resolution waits until the first Value access, which is the first batch submission,
            // so the service need not be available when this object is built.
            _contentInventorySheetService = new Lazy<IContentInventorySheetService>(() => App.ServiceProvider.GetService<IContentInventorySheetService>()!);
            _logger = logger;
            _contentInventorySheetRepository = repository;
        }

        public async Task<ServiceResult> SynchronizeAll() {
            using var _ = _logger.LogInOut();
            
            // Ensure only one instance can set IsSyncInProgress to true
            await _lockForSynchronize.WaitAsync();
            try {
                // A concurrent caller returns Warning at once rather than waiting for the running
                // sync.
                if (IsSyncInProgress) {
                    _logger.LogWarning("SynchronizeAll: Sync already in progress");
                    return ServiceResult.Warning();
                }
                IsSyncInProgress = true;
            } finally {
                _lockForSynchronize.Release();
            }

            try {
                // Fetch only items that are queued for synchronization  
                var itemsToSync = await _contentInventorySheetRepository.WhereAsync(x => x.ItemStatus == ItemStatus.QueuedForSync);
                // Items are grouped by ClaimId so each claim is submitted separately; when no
                // items are queued, the run returns Success without sending any notification.
                var groupedItemsByClaimId = itemsToSync.GroupBy(x => x.ClaimId);

                if (!groupedItemsByClaimId.Any()) {
                    _logger.LogDebug("SynchronizeAll: No items to synchronize");
                    return ServiceResult.Success();
                }

                int errorCount = 0;

                foreach (var claimIdGroup in groupedItemsByClaimId) {
                    try {
                        var itemsForClaim = claimIdGroup.ToList();

                        // Example: a claim with 45 items goes out in batches of 20, 20 and 5; if
                        // the second batch fails, 25 items sync and 20 are added to errorCount.
                        int syncedItemCount = await SynchronizeItemsAsync(itemsForClaim);

                        // Count the items with unsuccessful batches
                        errorCount += itemsForClaim.Count() - syncedItemCount;
                    } catch (Exception ex) {
                        _logger.LogError(ex, $"{nameof(SynchronizeAll)}: Unable to submit Content Inventory Sheet items for ClaimId: {claimIdGroup.Key}");
                        // An exception for one claim adds only 1 to the count and the loop moves
                        // on to the next claim, so errorCount can count both items and claims.
                        errorCount++;
                    }
                }

                // One notification per run reports overall success or failure; the error result
                // carries the total count.
                if (errorCount > 0) {
                    await _notificationManager.SendNotificationAsync(
                        NotificationType.ContentInventorySheetSyncNotification,
                        AppResources.ContentInventorysheetSyncFailure,
                        AppResources.OfflineDataSyncUnsuccessful,
                        new ContentInventorySheetSyncPayload(false));
                    return ServiceResult.Error($"{nameof(SynchronizeAll)}: Sync failed for ({errorCount}) batches");
                } else {
                    await _notificationManager.SendNotificationAsync(
                        NotificationType.ContentInventorySheetSyncNotification,
                        AppResources.ContentInventorysheetSyncSuccess,
                        AppResources.OfflineDataSyncSuccessful,
                        new ContentInventorySheetSyncPayload(true));
                }

                return ServiceResult.Success();
            } catch (Exception ex) {
                // Failures outside the per-claim loop, such as the repository query, end the run
                // without a notification.
                _logger.LogError(ex, "Error during synchronization.");
                return ServiceResult.Error(ex.Message);
            } finally {
                // This is cleared without the semaphore; a new run can start once this line
                // completes.
                IsSyncInProgress = false;
            }
        }

        /// <summary>
        /// Returns how many items were in batches the service accepted; a failed batch is logged
        /// and skipped, and the later batches are still sent.
        /// </summary>
        private async Task<int> SynchronizeItemsAsync(IReadOnlyCollection<ContentInventorySheetItem> items) {
            int successfullySynced = 0;

            for (int skip = 0; skip < items.Count; skip += SYNC_BATCH_COUNT) {
                // Perform batching
                var batchedItems = items.Skip(skip).Take(SYNC_BATCH_COUNT).ToList();

                if (!batchedItems.Any()) {
                    return successfullySynced;
                }

                // Submit the claimInspectionItems to API service
                var syncResult = await _contentInventorySheetService.Value.SubmitContentInventorySheetItemsAsync(batchedItems);

                if (syncResult.Status != ServiceResultStatus.Success) {
                    _logger.LogError($"{nameof(SynchronizeItemsAsync)}: {syncResult.Message}");
                    continue;
                }

                successfullySynced += batchedItems.Count;
            }

            return successfullySynced;
        }
    }
}
