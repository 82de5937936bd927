/*
 * Submits stored Tne entries one at a time and reports the outcome through a notification.
 * SynchronizeAll uses a semaphore-guarded flag to refuse a run that overlaps another. It loads all
 * entries from a lazily resolved ITneEntryService and submits those without errors, oldest first.
 * Failures are counted without stopping the loop, and the count decides whether a failure or a
 * success notification is sent. IsSyncInProgress raises SyncStateChanged only when its value
 * actually changes, and it is cleared when the run ends.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Notifications;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Synchronizers;

public sealed class TneEntrySynchronizer : ITneEntrySynchronizer, IComplexSynchronizer
{
    readonly INotificationManager _notificationManager;
    private readonly Lazy<ITneEntryService> _tneEntryService;
    private readonly ILogger<TneEntrySynchronizer> _logger;
    public TneEntrySynchronizer(ILogger<TneEntrySynchronizer> logProvider, INotificationManager notificationManager)
    {
        _notificationManager = notificationManager;
        // The entry service is resolved from App.ServiceProvider on first use, not at
        // construction.
        _tneEntryService = new Lazy<ITneEntryService>(() => App.ServiceProvider.GetService<ITneEntryService>());
        _logger = logProvider;
    }
    private bool _isSyncInProgress;
    public bool IsSyncInProgress
    {
        get => _isSyncInProgress;
        // The event fires only on a real change, so setting the same value twice notifies once.
        set
        {
            if (_isSyncInProgress != value)
            {
                _isSyncInProgress = value;
                SyncStateChanged?.Invoke(this, value);
            }
        }
    }
    public event EventHandler<bool> SyncStateChanged;

    /// <summary>
    /// The semaphore guards only the check and the setting of the flag and is released before the
    /// work starts. A second caller therefore receives Warning at once instead of waiting for the
    /// running sync.
    /// </summary>
    private readonly SemaphoreSlim _lockForSynchronize = new(1, 1);
    public async Task<ServiceResult> SynchronizeAll()
    {
        using var _ = _logger.LogInOut();

        await _lockForSynchronize.WaitAsync();
        try
        {
            if (IsSyncInProgress)
            {
                _logger.LogWarning("Sync already in progress");
                return new ServiceResult { Status = ServiceResultStatus.Warning };
            }

            IsSyncInProgress = true;
        }
        finally
        {
            _lockForSynchronize.Release();
        }

        // This finally clears the flag on every exit, including early returns and exceptions from
        // loading entries or sending notifications.
        try
        {
            var allTneEntries = await _tneEntryService.Value.GetAllAsync();
            // Ordering ensures we don't accidentally submit an edit before creation.
            var entries = allTneEntries.Where(x => !x.HasError).OrderBy(x => x.CreatedDate).ToList();
            // With no eligible entries, the method returns Success without sending a notification.
            if (entries.Count == 0)
            {
                _logger.LogDebug("No TneEntries to synchronize");
                return new ServiceResult { Status = ServiceResultStatus.Success };
            }

            var errorCount = 0;
            // An exception from one entry is logged and counted, and the loop moves on to the next
            // entry.
            foreach (var tneEntry in entries)
            {
                try
                {
                    var response = await SynchronizeEntity(tneEntry);
                    if (response.Status != ServiceResultStatus.Success)
                    {
                        _logger.LogError(response.Message);
                        errorCount++;
                        continue;
                    }
                    
                    _logger.LogDebug("Submitted TneEntry");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Unable to submit TneEntry: {@TneEntry}", tneEntry);
                    errorCount++;
                }
            }
            // For example, with five entries of which two fail, a failure notification is sent and
            // the message reads "Sync failed for (2) records".
            if (errorCount > 0)
            {
                await _notificationManager.SendNotificationAsync(NotificationType.TneSyncNotification,
                    AppResources.TnESyncFailure,
                    AppResources.OfflineDataSyncUnsuccessful,
                    new TneSyncPayload(false));
                return new ServiceResult { Status = ServiceResultStatus.Error, Message = $"Sync failed for ({errorCount}) records" };
            }
            await _notificationManager.SendNotificationAsync(NotificationType.TneSyncNotification,
                AppResources.TnESyncSuccess,
                AppResources.OfflineDataSyncSuccessful,
                new TneSyncPayload(true));
            return new ServiceResult { Status = ServiceResultStatus.Success };
        }
        finally
        {
            IsSyncInProgress = false;
        }
    }

    /// <summary>
    /// A non-blank string from SubmitTneEntryAsync becomes the error message; a null, empty or
    /// whitespace result counts as Success.
    /// </summary>
    private async Task<ServiceResult> SynchronizeEntity(Services.Models.TimeNotesExpenses.TneEntry tneEntry)
    {
        var submitResult = await _tneEntryService.Value.SubmitTneEntryAsync(tneEntry);
        if (!string.IsNullOrWhiteSpace(submitResult))
        {
            return new ServiceResult { Status = ServiceResultStatus.Error, Message = submitResult};
        }

        return new ServiceResult {Status = ServiceResultStatus.Success};
    }
}
