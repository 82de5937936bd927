/*
 * Stores and submits TneEntry records. When the app is connected, an entry goes to the remote
 * service client. When offline, it is saved to the local repository if offline entries are
 * enabled. After a successful remote submit the local copy is deleted, and after a successful
 * submit or offline save the selected claim may be refreshed, depending on the entry's work code.
 * RecordChanged is raised for each local create, update or delete made here. Connectivity changes
 * and user session updates start a background sync through the synchronizer, whose sync-state
 * changes this service raises again as its own.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Events;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Synchronizers;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.Services;

/// <inheritdoc cref="ITneEntryService"/>
public sealed class TneEntryService : ITneEntryService
{
    /// <summary>
    /// Work codes that trigger a refresh of the selected claim when an entry for that claim is
    /// submitted. Each is compared with TneEntry.WorkCode by its numeric text ("D" format), not by
    /// its name.
    /// </summary>
    private static readonly ActivityCode[] _activityCodesThatChangeClaim =
    [
        ActivityCode.FirstContact,
        ActivityCode.ActualInspectionDate,
        ActivityCode.GrossInitialEstimate
    ];

    private readonly IAppService _AppService;
    private readonly IClaimsService _claimsService;
    private readonly IAppSettings _appSettings;
    private readonly ITneEntrySynchronizer _tneEntrySynchronizer;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<TneEntryService> _Logger;
    private readonly ITneEntryFactory _TneEntryFactory;
    private readonly IQuanoVelServiceClient _QuanoVelServiceClient;
    private readonly IRepository<TneEntry> _tneEntryRepository;
    private readonly IAppSettingsService AppSettingsService;

    public event RecordChangedEventHandler RecordChanged;
    public event EventHandler<bool> SyncStateChanged;

    public TneEntryService(ILogger<TneEntryService> loggerProvider, IAppService appService,
        IQuanoVelServiceClient quanoVelServiceClient, ITneEntryFactory tneEntryFactory,
        IRepository<TneEntry> tneEntryRepository, IClaimsService claimsService, IAppSettings appSettings,
        ITneEntrySynchronizer tneEntrySynchronizer, IAuthenticationService authenticationService, IAppSettingsService appSettingsService)
    {
        _Logger = loggerProvider;
        _AppService = appService;
        _QuanoVelServiceClient = quanoVelServiceClient;
        _TneEntryFactory = tneEntryFactory;
        _tneEntryRepository = tneEntryRepository;
        _claimsService = claimsService;
        _appSettings = appSettings;
        _tneEntrySynchronizer = tneEntrySynchronizer;
        _authenticationService = authenticationService;
        AppSettingsService = appSettingsService;
        // Both the connectivity and session handlers call SynchronizeRecords, which starts a sync
        // only when the app is both connected and authenticated.
        _AppService.ConnectivityChanged += AppServiceOnConnectivityChanged;
        _authenticationService.UserSessionUpdated += AuthenticationServiceOnUserSessionUpdated;
        _tneEntrySynchronizer.SyncStateChanged += TneEntrySynchronizerOnSyncStateChanged;
    }


    public bool IsSyncInProgress => _tneEntrySynchronizer.IsSyncInProgress;
    async Task<IList<TneEntry>> ITneEntryService.GetAllAsync()
    {
        var tneEntries = await _tneEntryRepository.GetAllAsync();

        return tneEntries;
    }

    async Task ITneEntryService.DeleteTneEntry(TneEntry itemTneEntry)
    {
        await _tneEntryRepository.DeleteAsync(itemTneEntry);
    }


    /// <summary>
    /// Returns an empty string on success and a user-facing message otherwise. There are three
    /// routes: remote submit when connected, a local save after a duplicate check when offline
    /// entries are enabled, and otherwise a connectivity-required message.
    /// </summary>
    public async Task<string> SubmitTneEntryAsync(TneEntry tneEntry)
    {
        using var _ = _Logger.LogInOut();

        var ignoreTneErrorMessage = false;
        var errorMessage = string.Empty;
        TneEntry persistedEntry = null;

        try
        {
            // A stored entry with the same Id marks this as a resubmit of a saved entry. That
            // decides Create versus Update in the offline event, and whether the error message is
            // written back at the end.
            persistedEntry =
                await _tneEntryRepository.FirstOrDefaultAsync(x =>
                    x.Id == tneEntry.Id);

            if (_AppService.Connected)
            {
                _Logger.LogInfo(GetType().Name, "Submit TneEntry remotely begin");
                var serviceResult = await _QuanoVelServiceClient.SubmitTneEntryAsync(tneEntry);

                if (serviceResult.Status == ServiceResultStatus.Success)
                {
                    // Single() throws unless the payload holds exactly one result, and that
                    // exception ends in the catch below with FailedToSubmitEntry.
                    var result = serviceResult.Payload.Single();
                    if (result.Success)
                    {
                        _Logger.LogInfo(GetType().Name, "Submit TneEntry remotely success");
                        if (persistedEntry != null)
                        {
                            var count = await _tneEntryRepository.DeleteAsync(persistedEntry);
                            if (count == 0)
                                _Logger.LogError(
                                    $"Unable to delete TneEntry after submit: {nameof(tneEntry.WorkCode)} = {tneEntry.WorkCode}, {nameof(tneEntry.Description)} = {tneEntry.Description}");
                            else
                            {
                                RecordChanged?.Invoke(this,
                                    new RecordChangedEventArgs<TneEntry>(persistedEntry, RecordChangeType.Delete));
                                // Clearing the reference keeps the write-back step at the end from
                                // saving the entry that was just deleted.
                                persistedEntry = null;
                            }
                        }

                        await MarkClaimUpdated(tneEntry);
                    }
                    else
                    {
                        _Logger.LogWarning("Submit TneEntry remotely failure: " + result.Message);
                        errorMessage = result.Message;
                    }
                }
                else
                {
                    _Logger.LogWarning(
                        $"Submit TneEntry remotely failure: {nameof(serviceResult.Status)} = {serviceResult.Status}, {nameof(serviceResult.Message)} = {serviceResult.Message}");
                    // Only this exact server message maps to the duplicate-entry text. Any other
                    // failed status gets the generic submit failure text.
                    errorMessage = serviceResult.Message == "Description already exists. Please enter a new description to proceed" ? AppResources.TnEDuplicateEntry : AppResources.FailedToSubmitEntry;
                    // A Denied status still returns the message but leaves the stored entry's
                    // ErrorMessage untouched.
                    ignoreTneErrorMessage = serviceResult.Status == ServiceResultStatus.Denied;
                }
            }
            else if (_appSettings.EnableTneOffline)
            {
                // A duplicate is another entry with a different Id but the same claim, work code
                // and description. Returning here skips the save and the write-back below.
                var isDuplicateTne = await IsDuplicateTneEntryAsync(tneEntry);
                if (isDuplicateTne)
                {
                    return AppResources.TnEDuplicateEntry;
                }
                // The save counts as successful only when the repository reports exactly one
                // affected record.
                var success = await _tneEntryRepository.SaveAsync(tneEntry) == 1;
                if (success)
                {
                    RecordChanged?.Invoke(this,
                        new RecordChangedEventArgs<TneEntry>(tneEntry,
                            persistedEntry == null ? RecordChangeType.Create : RecordChangeType.Update));
                    await MarkClaimUpdated(tneEntry);
                }
                else
                {
                    errorMessage = AppResources.FailedToSaveEntry;
                }
            }
            else
            {
                _Logger.LogInfo(GetType().Name, "Submit TneEntry remotely failure: Not connected");
                errorMessage = AppResources.Validation_ConnectivityRequired;
            }
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex,
                $"Unable to save record: {nameof(tneEntry.WorkCode)} = {tneEntry.WorkCode}, {nameof(tneEntry.Description)} = {tneEntry.Description}");
            errorMessage = AppResources.FailedToSubmitEntry;
        }

        // The message is written back only to an entry that was already stored, only when it
        // differs, and never for Denied. For example, a stored entry that fails online with a
        // non-Denied status gets FailedToSubmitEntry saved and an Update event. If the delete
        // after a successful submit removed nothing, an empty message is saved over any earlier
        // error.
        if (persistedEntry != null && tneEntry.ErrorMessage != errorMessage && !ignoreTneErrorMessage)
        {
            tneEntry.ErrorMessage = errorMessage;
            await _tneEntryRepository.SaveAsync(tneEntry);
            RecordChanged?.Invoke(this, new RecordChangedEventArgs<TneEntry>(tneEntry, RecordChangeType.Update));
        }

        _Logger.LogInfo(GetType().Name, "Submit TneEntry remotely message = " + errorMessage);
        return errorMessage;
    }



    /// <summary>
    /// Builds the entry through the factory and submits it. The catch here covers the factory call,
    /// since the inner submit already handles its own exceptions.
    /// </summary>
    async Task<string> ITneEntryService.SubmitTneEntryAsync(string claimUniqueId, string description, decimal amount, decimal hours, decimal quantity
        , DateTimeOffset transactionDate, string workCode)
    {
        using var _ = _Logger.LogInOut();

        TneEntry tneEntry = null;
        try
        {
            _Logger.LogDebug("Creating new TneEntry");
            tneEntry = _TneEntryFactory.New(claimUniqueId, description, amount, hours, quantity, transactionDate, workCode);
            _Logger.LogDebug("Created new TneEntry: {@TneEntry}", tneEntry);
            var errorMessage = await SubmitTneEntryAsync(tneEntry);

            return errorMessage;
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex,
                "Unable to save record: {@TneRecordData}", tneEntry);

            return AppResources.FailedToSubmitEntry;
        }
    }

    async Task<IList<TneEntry>> ITneEntryService.GetTneEntriesForClaim(string claimUniqueId)
    {
        var result = await _tneEntryRepository.WhereAsync(x => x.ClaimUniqueId == claimUniqueId);

        return result;
    }

    Task<TneEntry> ITneEntryService.GetByIdAsync(Guid tneEntryId) => _tneEntryRepository.FirstOrDefaultAsync(x => x.Id == tneEntryId);

    private void AppServiceOnConnectivityChanged(object sender, EventArgs e)
    {
        SynchronizeRecords();
    }

    private void SynchronizeRecords()
    {
        if (_AppService.Connected && _authenticationService.IsAuthenticated)
        {
            // Starts the sync on the thread pool; the event handler returns without waiting for it
            // to finish.
            Task.Run(_tneEntrySynchronizer.SynchronizeAll).ConfigureAwait(false);
        }
    }

    private void AuthenticationServiceOnUserSessionUpdated(object sender, UserSessionEventArgs e)
    {
        SynchronizeRecords();
    }

    /// <summary>
    /// Raises the synchronizer's state again with this service as the sender.
    /// </summary>
    private void TneEntrySynchronizerOnSyncStateChanged(object sender, bool isSyncInProgress) => SyncStateChanged?.Invoke(this, isSyncInProgress);

    /// <summary>
    /// Refreshes the selected claim only when the entry belongs to it and its work code matches one
    /// of the listed activity codes.
    /// </summary>
    private async Task MarkClaimUpdated(TneEntry tneEntry)
    {
        if (tneEntry.ClaimUniqueId == _claimsService.SelectedClaim?.ClaimUniqueID &&
            _activityCodesThatChangeClaim.Any(code => code.ToString("D") == tneEntry.WorkCode))
        {
            // For example, a work code equal to the numeric value of GrossInitialEstimate finds
            // that code. It maps to null, so the whole claim is refreshed with
            // ClaimChangedValues.All.
            var activityCode = _activityCodesThatChangeClaim.FirstOrDefault(code => code.ToString("D") == tneEntry.WorkCode);
            var claimChangedValue = MapActivityCodeToClaimChangedValue(activityCode);
            if (claimChangedValue.HasValue)
            {
                await _claimsService.UpdateSelectedClaim(claimChangedValue.Value);
            }
            else
            {
                await _claimsService.UpdateSelectedClaim(ClaimChangedValues.All);
            }
        }
    }
    /// <summary>
    /// Excludes the entry's own Id, so resaving an existing entry does not count as a duplicate of
    /// itself.
    /// </summary>
    private Task<bool> IsDuplicateTneEntryAsync(TneEntry entry)
    {
        return _tneEntryRepository.AnyAsync(tne => tne.Id != entry.Id &&
                                                   tne.ClaimUniqueId == entry.ClaimUniqueId &&
                                                   tne.WorkCode == entry.WorkCode && tne.Description == entry.Description);
    }
    /// <summary>
    /// Only two activity codes have a specific changed value. Any other code returns null, and the
    /// caller falls back to refreshing everything.
    /// </summary>
    private ClaimChangedValues? MapActivityCodeToClaimChangedValue(ActivityCode activityCode)
    {
        switch (activityCode)
        {
            case ActivityCode.FirstContact:
                return ClaimChangedValues.FirstContact;
            case ActivityCode.ActualInspectionDate:
                return ClaimChangedValues.InspectionDate;
            default:
                return null;
        }
    }
}
