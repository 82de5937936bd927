/*
 * Keeps the app's claims, the selected claim and a persisted update-state flag in step with the
 * server and the local claim repository. Reads go through GetClaimsWhereAsync or GetClaim, which
 * may first synchronize with the server when connected and then always read from the local
 * repository, so callers get local data whether or not a sync ran. Claim notifications from the
 * app service set the update state to InProgress, then on a background task force a claims sync,
 * refresh or remove the selected claim, and raise UpdateReceived. Edits go through
 * UpdateSelectedClaim, which advances the claim's status, saves it, syncs it when connected and
 * raises SelectedClaimUpdated. The _IsClaimsSynced flag is shared by these paths and is
 * overwritten by every GetClaimsWhereAsync call.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Contracts;
using Microsoft.Extensions.Logging;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Services.Models.Claims;
using System.Collections.Concurrent;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Analytics.Sentry;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.Services
{
    public class ClaimsService : ObservableObject, IClaimsService
    {
        private readonly IRepository<Claim> _ClaimRepository;
        private readonly IAppService _AppService;
        private readonly ISynchronizationService _SynchronizationService;
        private readonly ILocalStorageService _LocalStorageService;
        private readonly IAppInsightsService _appInsightsService;
        private readonly ISentryService _sentryService;
        private readonly IActivityLogService _activityLogService;

        private readonly ILogger<ClaimsService> _Log;

        /// <summary>
        /// Local storage key that holds UpdateState, so the flag is kept in storage rather than in
        /// this instance.
        /// </summary>
        private const string _HAS_CLAIM_UPDATES_KEY = "HAS_CLAIM_UPDATES_KEY";
        /// <summary>
        /// Static, so all instances of the service serialize access to the storage keys it guards,
        /// including the last-update timestamp written by UpdateClaims.
        /// </summary>
        private static readonly object _lockUpdateObject = new();

        /// <summary>
        /// True only when the latest GetClaimsWhereAsync call ran a server sync; reset at the start
        /// of each such call and by offline notifications, and read by UpdatedApplied and
        /// HandleDeleteClaimNotification.
        /// </summary>
        private bool _IsClaimsSynced;
        private Claim _SelectedClaim;

        public bool IsFirstSubmit { get; set; } = true;

        public ClaimsService(IRepository<Claim> claimRepository, IAppService appService, ISynchronizationService synchronizationService,
            ILocalStorageService localStorageService, IAppInsightsService appInsightsService, ISentryService sentryService, ILogger<ClaimsService> logProvider,
            IActivityLogService activityLogService)
        {
            _Log = logProvider;
            _Log.LogDebug("Creating ClaimsService");
            _ClaimRepository = claimRepository;
            _AppService = appService;
            _SynchronizationService = synchronizationService;
            _LocalStorageService = localStorageService;
            _appInsightsService = appInsightsService;
            _sentryService = sentryService;
            _activityLogService = activityLogService;

            // Every claim notification handler below funnels into HandleClaimNotification; these
            // subscriptions are removed in the finalizer.
            _AppService.OnUserInteractionStopped += OnUserInteractionStopped;
            _AppService.OnClaimAssignedNotification += OnClaimAssignedNotification;
            _AppService.OnClaimUpdatedNotification += OnClaimUpdatedNotification;
            _AppService.OnClaimUnassignedNotification += OnClaimUnassignedNotification;
            _AppService.OnClaimRejectedNotification += OnClaimRejectedNotification;
        }

        ~ClaimsService()
        {
            if (_AppService != null)
            {
                _AppService.OnClaimRejectedNotification -= OnClaimRejectedNotification;
                _AppService.OnClaimUnassignedNotification -= OnClaimUnassignedNotification;
                _AppService.OnClaimUpdatedNotification -= OnClaimUpdatedNotification;
                _AppService.OnClaimAssignedNotification -= OnClaimAssignedNotification;
                _AppService.OnUserInteractionStopped -= OnUserInteractionStopped;
            }
        }

        #region State Properties

        /// <summary>
        /// The getter seeds storage with NoUpdates when the key is absent, so it never reads a
        /// missing key; the setter is private, so only this class moves the state between
        /// InProgress, HasUpdates and NoUpdates.
        /// </summary>
        public ClaimUpdateState UpdateState
        {
            get
            {
                lock (_lockUpdateObject)
                {

                    if (!_LocalStorageService.Exists(_HAS_CLAIM_UPDATES_KEY))
                        _LocalStorageService.Put(_HAS_CLAIM_UPDATES_KEY, ClaimUpdateState.NoUpdates);

                    return _LocalStorageService.Get<ClaimUpdateState>(_HAS_CLAIM_UPDATES_KEY);
                }
            }
            private set
            {
                lock (_lockUpdateObject)
                {
                    _LocalStorageService.Put(_HAS_CLAIM_UPDATES_KEY, value);
                }
            }
        }

        #endregion

        #region Events
        public event EventHandler<BaseClaimPayload> UpdateReceived;
        #endregion

        #region Selected Claim Properties

        public Claim SelectedClaim
        {
            get => _SelectedClaim;
            set
            {
                // SetProperty returns true only when the reference changes, so SelectedClaimStatus
                // is announced only for a real change of selection.
                if (SetProperty(ref _SelectedClaim, value))
                    OnPropertyChanged(nameof(SelectedClaimStatus));
            }
        }

        /// <summary>
        /// With no selection the status reads as New; otherwise the claim's status Guid is mapped
        /// to the enum by ToStatus.
        /// </summary>
        public ClaimStatusId SelectedClaimStatus => (SelectedClaim == null) ?
            ClaimStatusId.New : SelectedClaim.StatusId.ToStatus();

        #endregion

        #region Select Claim Updated Event
        public event EventHandler<ClaimChangedEventArgs> SelectedClaimUpdated;
        #endregion

        #region Public Methods

        /// <summary>
        /// Example of the filter: with a cutoff of 24 hours and the time 10:00 UTC, a claim
        /// accepted at 09:00 the previous day is dropped, one accepted at 11:00 the previous day is
        /// kept, and a claim never accepted is always kept.
        /// </summary>
        public async Task<ServiceResult<IList<Claim>>> UpdateClaims(bool force)
        {

            /* We only want to get claims that are not accepted, or accepted within the last 24 hours. */

            var dateToConsiderAcceptedClaimOld = DateTime.UtcNow.AddHours(-AppConstants.HOURS_TO_HIDE_ACCEPTED_CLAIM_AFTER);

            var getClaimsResult =
                await GetClaimsWhereAsync(
                    claim => claim.AcceptedDate == null || claim.AcceptedDate > dateToConsiderAcceptedClaimOld,
                    force);

            // Success reflects the local read, so the timestamp is written for any successful
            // forced call, whether or not a connection allowed the sync.
            if (getClaimsResult.Status == ServiceResultStatus.Success && force)
            {
                lock (_lockUpdateObject)
                {
                    _LocalStorageService.Put("LAST_CLAIMS_UPDATE_DATETIME", (DateTime?)DateTime.UtcNow);
                }
            }

            return getClaimsResult;
        }

        /// <summary>
        /// Needs a non-null SelectedClaim; the claim object is mutated in place, so SetProperty
        /// would not fire and the status change is raised by hand.
        /// </summary>
        public void SetSelectedClaimStatus(ClaimStatusId statusId)
        {
            SelectedClaim.SetStatusId(statusId.GetGuid());

            OnPropertyChanged(nameof(SelectedClaimStatus));
        }

        /// <summary>
        /// Reloads the selection from the repository and assigns the backing field directly,
        /// bypassing SetProperty. Both change notifications are then raised explicitly. If the
        /// claim has since been deleted, the selection becomes null. A claim selected while the
        /// repository is read stays selected.
        /// </summary>
        private async Task HardRefreshSelectedClaim()
        {
            if (SelectedClaim != null)
            {
                var selected = _SelectedClaim;
                var claim = await _ClaimRepository.FirstOrDefaultAsync(x => x.Id == selected.Id);
                if (_SelectedClaim != selected)
                    return;

                _SelectedClaim = claim;

                OnPropertyChanged(nameof(SelectedClaim));
                OnPropertyChanged(nameof(SelectedClaimStatus));
            }
        }

        /// <summary>
        /// The flag is cleared only if the last claims fetch actually reached the server; otherwise
        /// the pending update stays flagged and the selection is not reloaded.
        /// </summary>
        public async Task UpdatedApplied()
        {
            if (_IsClaimsSynced)
            {
                UpdateState = ClaimUpdateState.NoUpdates;
                await HardRefreshSelectedClaim();
            }
        }

        public async Task UpdateSelectedClaim(ClaimChangedValues changedValues = ClaimChangedValues.All)
        {
            // Advance the status according to the changed values, save and sync the claim,
            // then notify subscribers
            SetSelectedClaimStatusByChangedValue(changedValues);
            // Raised although the reference is unchanged, so bindings re-read the claim whose
            // status may have just changed.
            OnPropertyChanged(nameof(SelectedClaim));

            // Saved locally before any sync, so the edit is kept in the repository even when
            // offline or when the sync fails.
            await _ClaimRepository.SaveAsync(SelectedClaim);

            if (_AppService.Connected) {
                var updateResult = await _SynchronizationService.SynchronizeEntity(SelectedClaim, SourceOfTruth.Server);
                if (updateResult.Status == ServiceResultStatus.Success)
                {
                    // Reloaded only on a successful sync, so the selection reflects what the sync
                    // wrote to the repository; otherwise the locally saved object stays selected.
                    await HardRefreshSelectedClaim();
                }
            }

            // Raised in every case, offline or after a failed sync included, carrying the same
            // changedValues that drove the status change.
            SelectedClaimUpdated?.Invoke(this, new ClaimChangedEventArgs(changedValues, SelectedClaim));
        }

        /// <summary>
        /// Goes through the SelectedClaim setter so change notifications fire; an id with no local
        /// match selects null.
        /// </summary>
        public async Task SetSelectedClaimById(Guid id)
        {
            var claim = await _ClaimRepository
                .FirstOrDefaultAsync(c => c.Id == id);

            SelectedClaim = claim;
        }

        /// <summary>
        /// The sync runs only when force is set and the app is connected; an exception from it is
        /// not caught here and leaves _IsClaimsSynced false.
        /// </summary>
        public async Task<ServiceResult<IList<Claim>>> GetClaimsWhereAsync(Expression<Func<Claim, bool>> predicate, bool force = false)
        {
            _IsClaimsSynced = false;
            if (force && _AppService.Connected)
            {
                await _SynchronizationService.SynchronizeClaims();
                _IsClaimsSynced = true;
            }

            var localClaimsResult = await TryGetLocalClaimsAsync(predicate);

            return localClaimsResult;
        }

        /// <summary>
        /// Retrieves a claim by unique id
        /// </summary>
        /// <param name="claimUniqueIdentifier"></param>
        public async Task<Claim> GetClaimByUniqueId(string claimUniqueIdentifier)
        {
            // Returns null both when no claim has this identifier and when the repository throws;
            // the exception is only logged.
            Claim claim = null;

            try
            {
                claim = await _ClaimRepository.FirstOrDefaultAsync(x => x.ClaimUniqueID == claimUniqueIdentifier);
            }
            catch (Exception e)
            {
                _Log.LogException("ClaimsService", "Unable to get claim", e);
            }

            return claim;
        }


        /// <summary>
        /// With useLocal false and a connection, this one claim is synced from the server first;
        /// the result is always read locally, so offline the call falls back to the stored copy.
        /// </summary>
        public async Task<ServiceResult<Claim>> GetClaim(Guid id, bool useLocal = true)
        {
            if (!useLocal && _AppService.Connected)
            {
                await _SynchronizationService.SynchronizeEntity<Claim, Guid?>(id, SourceOfTruth.Server);
            }

            var localClaimResult = await TryGetLocalClaimAsync(id);

            return localClaimResult;
        }

        public bool IsClaimReportSubmissionInProgress(Guid? claimId)
        {
            if (!claimId.HasValue)
            {
                _Log.LogInformation("IsClaimReportSubmissionInProgress: Claim ID is null. Returning false.");
                return false;
            }

            return _activityLogService.IsReportSubmissionInProgress(claimId.Value);
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Repository failures become an Error result carrying the exception message instead of
        /// propagating.
        /// </summary>
        private async Task<ServiceResult<IList<Claim>>> TryGetLocalClaimsAsync(Expression<Func<Claim, bool>> predicate)
        {
            try
            {
                var localClaims = await _ClaimRepository.WhereAsync(predicate);
                return new ServiceResult<IList<Claim>> { Payload = localClaims, Status = ServiceResultStatus.Success };
            }
            catch (Exception e)
            {
                _Log.LogException("ClaimsService", "Unable to get local claims", e);
                return new ServiceResult<IList<Claim>> { Message = e.Message, Status = ServiceResultStatus.Error };
            }
        }

        private async Task<ServiceResult<Claim>> TryGetLocalClaimAsync(Guid guid)
        {
            try
            {
                var localClaim = await _ClaimRepository.FirstOrDefaultAsync(c => c.Id == guid);
                // A missing claim yields Error with no Message set, while a thrown failure yields
                // Error with the exception message.
                if (localClaim != null)
                    return new ServiceResult<Claim> { Payload = localClaim, Status = ServiceResultStatus.Success };

                else return new ServiceResult<Claim> { Status = ServiceResultStatus.Error };
            }
            catch (Exception e)
            {
                _Log.LogException("ClaimsService", $"Failed to get local claim data: {guid}", e);
                return new ServiceResult<Claim> { Message = e.Message, Status = ServiceResultStatus.Error };
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// If interaction stops while a notification refresh is still InProgress, the state becomes
        /// HasUpdates; the background task may later overwrite it when it finishes.
        /// </summary>
        private void OnUserInteractionStopped(object sender, EventArgs e)
        {
            if (UpdateState == ClaimUpdateState.InProgress)
                UpdateState = ClaimUpdateState.HasUpdates;
        }

        private void OnClaimAssignedNotification(object sender, ClaimAssignedPayload e)
        {
            HandleClaimNotification(NotificationType.ClaimAssignedNotification, e.ClaimId, e);
        }

        private void OnClaimUpdatedNotification(object sender, ClaimUpdatedPayload e)
        {
            HandleClaimNotification(NotificationType.ClaimUpdatedNotification, e.ClaimId, e);
        }

        private void OnClaimUnassignedNotification(object sender, ClaimUnassignedPayload e)
        {
            HandleClaimNotification(NotificationType.ClaimUnassignedNotification, e.ClaimId, e);
        }

        private void OnClaimRejectedNotification(object sender, ClaimRejectedPayload e)
        {
            HandleClaimNotification(NotificationType.ClaimRejectedNotification, e.ClaimId, e);
        }

        /// <summary>
        /// InProgress is set synchronously and the method returns without awaiting; the sync and
        /// refresh run on a thread-pool task.
        /// </summary>
        private void HandleClaimNotification(NotificationType notificationType, Guid claimId, BaseClaimPayload claimPayload)
        {
            UpdateState = ClaimUpdateState.InProgress;

            if (_AppService.Connected) {
                Task.Run(async () => {
                    try
                    {
                        await UpdateClaims(true);

                        // UpdateClaims(true) sets _IsClaimsSynced only if the connection was still
                        // up when it checked, so this picks NoUpdates only when the server was
                        // really reached.
                        UpdateState = _IsClaimsSynced ? ClaimUpdateState.NoUpdates : ClaimUpdateState.HasUpdates;

                        // Unassigned claims are removed locally and deselected; every other
                        // notification type reloads the selection from the freshly synced
                        // repository.
                        if (notificationType == NotificationType.ClaimUnassignedNotification)
                        {
                            await HandleDeleteClaimNotification(claimId);
                        }
                        else
                        {
                            await HardRefreshSelectedClaim();
                        }

                        // Raised on the thread-pool thread, and only after the sync and refresh
                        // completed without an exception.
                        UpdateReceived?.Invoke(this, claimPayload);
                    }
                    catch (Exception exception)
                    {
                        // Any failure leaves the state at HasUpdates and skips UpdateReceived.
                        UpdateState = ClaimUpdateState.HasUpdates;
                        _Log.LogException("ClaimsService", $"Failed to handle claim notification\r\nNotification Type: {notificationType}\r\nClaimId: {claimId}\r\nPayload: {claimPayload}", exception);
                        _appInsightsService.RecordException(exception, $"ClaimsService.HandleClaimNotification - SMS-1054");
                    }
                });
            }
            else
            {
                // Marked as not synced so HandleDeleteClaimNotification deletes the local row
                // itself and UpdatedApplied will not clear the flag.
                _IsClaimsSynced = false;
                UpdateState = ClaimUpdateState.HasUpdates;

                if (notificationType == NotificationType.ClaimUnassignedNotification)
                {
                    Task.Run(async () =>
                    {
                        await HandleDeleteClaimNotification(claimId);
                    }).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// When a sync already ran, the local delete is skipped and the repository is left as the
        /// sync wrote it; deselection happens in both cases.
        /// </summary>
        private async Task HandleDeleteClaimNotification(Guid claimId)
        {
            // If we didn't already sync with the server
            if (!_IsClaimsSynced)
            {
                var claimToDelete = await _ClaimRepository.FirstOrDefaultAsync(x => x.Id == claimId);

                if (claimToDelete != null)
                {
                    await _ClaimRepository.DeleteAsync(claimToDelete);
                }
            }

            if (SelectedClaim != null)
            {
                if (claimId == SelectedClaim.Id)
                {
                    // The backing field is cleared directly, so no property-change notification is
                    // raised, then the app navigates to the map route; the navigation service is
                    // resolved from the app's provider at call time.
                    var navigationService = App.ServiceProvider.GetService<INavigationService>();
                    _SelectedClaim = null;
                    await navigationService.GoBackAsync("//MapPage", null);
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// FirstContact promotes New or Reassigned to FirstContactMade, and InspectionDate promotes
        /// New, FirstContactMade or Reassigned to AppointmentMade; for example, a claim at
        /// AppointmentMade stays there on FirstContact, and all other values leave the status
        /// alone.
        /// </summary>
        private void SetSelectedClaimStatusByChangedValue(ClaimChangedValues changedValues)
        {
            switch (changedValues)
            {
                case ClaimChangedValues.FirstContact:
                    if (SelectedClaimStatus == ClaimStatusId.New || SelectedClaimStatus == ClaimStatusId.Reassigned)
                        SetSelectedClaimStatus(ClaimStatusId.FirstContactMade);
                    break;
                case ClaimChangedValues.InspectionDate:
                    if (SelectedClaimStatus == ClaimStatusId.New ||
                        SelectedClaimStatus == ClaimStatusId.FirstContactMade ||
                        SelectedClaimStatus == ClaimStatusId.Reassigned)
                        SetSelectedClaimStatus(ClaimStatusId.AppointmentMade);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }

}
