/*
 * View model for the claims map page. Once location permission is granted it loads the user's
 * claims through the claims service and exposes them to the map and list views. It also drives a
 * claim summary panel, a status snackbar, and commands that open the detail, photo, field report,
 * account and offline pages. Page lifecycle calls run in order: Initialize reloads the persisted
 * notification lists, ViewAppearing and ViewAppearedAsync attach handlers and refresh claims, and
 * the disappearing calls detach them. UpdateClaims fetches claims, replaces AllClaims on the main
 * thread, recomputes the snackbar, redraws pins and resolves any pending notification tap. The
 * snackbar relies on two persisted lists of claim ids with first-seen times and a 30-second timer
 * that repeats the recompute.
 */
using IPhoneDialer = Lightning.MAUI.Core.Model.IPhoneDialer;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Timers;

namespace Lightning.MAUI.Core.ViewModels
{
    public sealed class MapViewModel : BasePageViewModel
    {
        private bool _showUserLocationOnMap;
        private bool _overlayVisible;
        private bool _isClaimPanelOpen;
        private SnackbarStatus _snackbar;
        /// <summary>
        /// The storage key is the constant's own name, because nameof yields the identifier text.
        /// The constructor, Initialize and UpdateSnackbarStatus all read or write the same slot
        /// under this key.
        /// </summary>
        private const string NEW_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION = $"{nameof(NEW_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION)}";
        private const string REASSIGNED_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION = $"{nameof(REASSIGNED_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION)}";

        public RelayCommand ClaimPanelCloseCommand { get; set; }

        public RelayCommand ToggleListViewCommand { get; set; }

        public RelayCommand NavigateToClaimCommand { get; set; }

        public RelayCommand PhoneCallCommand { get; set; }

        public AsyncRelayCommand DetailsCommand { get; set; }

        public RelayCommand OpenSettingsCommand { get; set; }

        public AsyncRelayCommand TakePictureCommand { get; set; }

        public AsyncRelayCommand OpenFieldReportPageCommand { get; set; }

        public AsyncRelayCommand MyAccountPageCommand { get; set; }

        public AsyncRelayCommand RefreshClaimsCommand { get; set; }

        public AsyncRelayCommand SearchClaimsByIdCommand { get; set; }

        public AsyncRelayCommand ShowTneOffLineCommand { get; set; }

        public override string PageName => "Map";

        public IClaimsService ClaimsService
        {
            get => _claimsService;
            set => SetProperty(ref _claimsService, value);
        }

        public CoreMapSpan MapVisibleRegion { get => _mapVisibleRegion; set => SetProperty(ref _mapVisibleRegion, value); }
        /// <summary>
        /// Each new view model starts its visible region from this shared static span until
        /// UpdateMapLocation replaces it with a region framing the claims and the user.
        /// </summary>
        public static CoreMapSpan DefaultInitialMapSpan = new CoreMapSpan(39.8283, -98.5795, 70, 70);
        private CoreMapSpan _mapVisibleRegion = DefaultInitialMapSpan;

        /// <summary>
        /// This is both the time a newly seen claim keeps the NewClaims snackbar alive and the
        /// interval of the timer that re-checks that window.
        /// </summary>
        private readonly TimeSpan _newClaimsSnackbarVisibleTime = TimeSpan.FromSeconds(30);
     

        public bool ShowUserLocationOnMap
        {
            get => _showUserLocationOnMap;
            set => SetProperty(ref _showUserLocationOnMap, value);
        }       
        
        public bool OverlayVisible
        {
            get => _overlayVisible;
            set => SetProperty(ref _overlayVisible, value);
        }

        /// <summary>
        /// Opening or closing the panel recomputes the snackbar. An open panel forces the
        /// CompareClaims state at the end of UpdateSnackbarStatus.
        /// </summary>
        public bool IsClaimPanelOpen
        {
            get => _isClaimPanelOpen;
            set
            {
                if (SetProperty(ref _isClaimPanelOpen, value))
                {
                    UpdateSnackbarStatus();
                }
            }
        }

        /// <summary>
        /// This holds the same two-status rule that TakePicture uses to return early. Callers raise
        /// its change notification after the selected claim changes, because it is computed on each
        /// read.
        /// </summary>
        public bool IsSelectedClaimEditable =>
            _claimsService.SelectedClaimStatus != ClaimStatusId.FieldReportComplete &&
            _claimsService.SelectedClaimStatus != ClaimStatusId.Accepted;

        public SnackbarStatus Snackbar
        {
            get => _snackbar;
            private set => SetProperty(ref _snackbar, value);
        }


        /// <summary>
        /// These titles are read from the selected claim on each access. OpenClaimPanel raises
        /// their change notifications when the selection switches to another claim.
        /// </summary>
        public string SelectedClaimCallButtonTitle => _claimsService.SelectedClaim.InsuredPhoneTitleByLOB();
        public string SelectedClaimEmailButtonTitle => _claimsService.SelectedClaim.InsuredEmailTitleByLOB();
        /// <summary>
        /// UpdateClaims assigns a new collection here rather than changing items in place.
        /// Searches, snackbar checks and map framing all read whichever collection is current.
        /// </summary>
        public ObservableCollection<Claim> AllClaims { get; set; } = new ObservableCollection<Claim>();

        private bool _isMapViewVisible = true;
        private string _listToolbarItemText = "List";
        private string _searchInput = String.Empty;
        private IClaimsService _claimsService;
        private bool _isListViewVisible;
        private bool _isViewAppearing;
        private readonly ILocalStorageService _localStorageService;
        /// <summary>
        /// Each entry pairs a claim id with the UTC time the claim was first seen in the New state.
        /// Entries are pruned once the claim leaves that state or disappears, and the list is saved
        /// to local storage after every recompute.
        /// </summary>
        private readonly List<ClaimReceivedDateTime> _newClaimsThatTriggeredNewClaimsNotification;
        /// <summary>
        /// This list plays the same role for claims in the Reassigned state. Its entries only stop
        /// a second reassignment alert for the same claim; they play no part in the timing.
        /// </summary>
        private readonly List<ClaimReceivedDateTime> _reassignedClaimsThatTriggeredNewClaimsNotification;
        private readonly IMapNavigator _mapNavigator;
        private readonly IMediaService _mediaService;
        private readonly IPermissionService _permissionService;
        private readonly IPhoneDialer _phoneDialer;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly ISynchronizationService _synchronizationService;
        private Claim _selectedListItem;
        /// <summary>
        /// This records whether location permission was granted the last time it was checked. A
        /// change from false to true triggers OnPermissionAccepted and a full claim load.
        /// </summary>
        private bool _locationPermissionAccepted;
        /// <summary>
        /// The timer is created lazily on the first new claim and then reused. It is stopped once
        /// every tracked new claim is older than the visible window.
        /// </summary>
        private System.Timers.Timer _timer;
        public readonly EventHandler CloseClaimPanelHandler;   // to propagate the eventhandler from AppShell to the underlying behavior

        /// <summary>
        /// The view sets this callback to redraw pins. UpdateClaims invokes it on the main thread
        /// after AllClaims has been replaced.
        /// </summary>
        public System.Action AddClaimsToMapAction { private get; set; }

        /// <summary>
        /// UpdateSnackbarStatus picks one of these values on each recompute.
        /// </summary>
        public enum SnackbarStatus
        {
            NoClaims,
            NewClaims,
            CompareClaims,
            TapToSelect,
            TapToRefresh
        }

        /// <summary>
        /// Every change re-runs UpdateSnackbarStatus, just as the other visibility setters do.
        /// </summary>
        public bool IsMapViewVisible
        {
            get => _isMapViewVisible;
            set
            {
                if (SetProperty(ref _isMapViewVisible, value))
                {
                    UpdateSnackbarStatus();
                }
            }
        }

        public string ListToolbarItemText
        {
            get => _listToolbarItemText;
            set => SetProperty(ref _listToolbarItemText, value);
        }

        /// <summary>
        /// ToggleListView keeps this flag as the inverse of IsMapViewVisible.
        /// </summary>
        public bool IsListViewVisible
        {
            get => _isListViewVisible;
            set
            {
                if (SetProperty(ref _isListViewVisible, value))
                {
                    UpdateSnackbarStatus();
                }
            }
        }

        public string SearchInput
        {
            get => _searchInput;
            set => SetProperty(ref _searchInput, value);
        }

        /// <summary>
        /// The panel opens only when the value actually changes to a non-null claim. Picking the
        /// item that is already selected does not reopen it, and clearing the item to null never
        /// opens it.
        /// </summary>
        public Claim SelectedListItem
        {
            get => _selectedListItem;
            set
            {
                if (SetProperty(ref _selectedListItem, value) && value != null)
                {
                    OpenClaimPanel(value);
                }
            }
        }

        /// <summary>
        /// Closing the panel first means neither view shows a stale summary after the switch. Each
        /// of the two visibility setters recomputes the snackbar in turn.
        /// </summary>
        private void ToggleListView()
        {
            CloseClaimPanel();
            IsMapViewVisible = !IsMapViewVisible;
            IsListViewVisible = !IsMapViewVisible;
            ListToolbarItemText = IsMapViewVisible ? "List" : "Map";
        }
        private async Task ShowOffLineTne()
        {
            using var _ = _Log.LogInOut();
            await NavigationService.GoToAsync(Routes.TneViewPage);
        }
        /// <summary>
        /// The search looks for an exact, case-insensitive match of the whole claim number and
        /// opens the first match. If AllClaims is empty or nothing matches, an alert shows the text
        /// that was entered.
        /// </summary>
        private async Task SearchClaimsByClaimNo()
        {
            var claimNos = AllClaims.Select(claim => claim.ClaimNo);
            DebugHelper.DebugWriteListItems(claimNos, $"All Claims");
            var matchingClaim = AllClaims.FirstOrDefault(s => string.Equals(s.ClaimNo.ToLower(), SearchInput.ToLower(), StringComparison.InvariantCultureIgnoreCase));
            if (matchingClaim != null)
            {
                DebugHelper.DebugWriteListItems(new List<string> { matchingClaim.ClaimNo }, $"Filtered Claims");
                OpenClaimPanel(matchingClaim);
                // The input is cleared only on success, so after a failed search the user can
                // correct the text.
                SearchInput = string.Empty;
            }
            else
            {
                await DialogService.AlertAsync(string.Format(AppResources.ClaimSearchNotFoundFormat, SearchInput), AppResources.Error, AppResources.Ok);
            }
        }
        /// <summary>
        /// The constructor stores the injected services, wires each command to its private handler
        /// and subscribes to two AppService events that the finalizer removes. It loads both
        /// notification lists from storage, falling back to empty lists, before the first snackbar
        /// computation.
        /// </summary>
        public MapViewModel(IClaimsService claimsService,
            IPhotoCaptureService photoCaptureService,
            IPermissionService permissionService,
            IPhoneDialer phoneDialer,
            IMapNavigator mapNavigator,
            IMediaService mediaService,
            ILocalStorageService localStorageService,
            ISynchronizationService synchronizationService)
        {
            _claimsService = claimsService;
            _photoCaptureService = photoCaptureService;
            _phoneDialer = phoneDialer;
            _permissionService = permissionService;
            _mapNavigator = mapNavigator;
            _mediaService = mediaService;
            _localStorageService = localStorageService;
            _synchronizationService = synchronizationService;

            AppService.DidEnterForeground += _AppService_DidEnterForeground;
            ClaimPanelCloseCommand = new RelayCommand(CloseClaimPanel);
            ToggleListViewCommand = new RelayCommand(ToggleListView);
            NavigateToClaimCommand = new RelayCommand(NavigateToClaim);
            PhoneCallCommand = new RelayCommand(OpenPhone);
            DetailsCommand = new AsyncRelayCommand(OpenDetailsPage);
            OpenSettingsCommand = new RelayCommand(OpenSettings);
            TakePictureCommand = new AsyncRelayCommand(TakePicture);
            OpenFieldReportPageCommand = new AsyncRelayCommand(OpenFieldReportPage);
            MyAccountPageCommand = new AsyncRelayCommand(About);
            RefreshClaimsCommand = new AsyncRelayCommand(RefreshClaims);
            ShowTneOffLineCommand = new AsyncRelayCommand(ShowOffLineTne);
            SearchClaimsByIdCommand = new AsyncRelayCommand(SearchClaimsByClaimNo);
            // This delegate is built once so that the same instance can be attached to and removed
            // from an event.
            CloseClaimPanelHandler = (_, _) => CloseClaimPanel();
            _newClaimsThatTriggeredNewClaimsNotification = _localStorageService.Get<List<ClaimReceivedDateTime>>(NEW_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, true) ?? new List<ClaimReceivedDateTime>();
            _reassignedClaimsThatTriggeredNewClaimsNotification = _localStorageService.Get<List<ClaimReceivedDateTime>>(REASSIGNED_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, true) ?? new List<ClaimReceivedDateTime>();
            AppService.OnUserInteractedWithNotification += OnUserInteractedWithNotification;
            // AllClaims is still empty at this point, so unless the claim panel is open this first
            // pass ends with NoClaims.
            UpdateSnackbarStatus();
        }

        /// <summary>
        /// The finalizer detaches the handlers that the constructor added to the AppService events.
        /// </summary>
        ~MapViewModel()
        {
            AppService.DidEnterForeground -= _AppService_DidEnterForeground;
            AppService.OnUserInteractedWithNotification -= OnUserInteractedWithNotification;
        }

        /// <summary>
        /// This reloads both notification lists from storage in place, because the fields are
        /// readonly. When the app is online it also shows a loading dialog without awaiting it.
        /// Either ViewAppearedAsync or OnDeviceSyncCompleted hides that dialog later.
        /// </summary>
        public override Task Initialize()
        {
            _Log.LogInformation("Initialize: Initializing Map page.");
            // Clearing before adding means a repeat Initialize never duplicates entries that the
            // constructor already loaded.
            _newClaimsThatTriggeredNewClaimsNotification.Clear();
            _reassignedClaimsThatTriggeredNewClaimsNotification.Clear();
            var storedNewClaimsThatTriggeredNewClaimsNotification = _localStorageService.Get<List<ClaimReceivedDateTime>>(NEW_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, true);
            var storedReassignedClaimsThatTriggeredNewClaimsNotification = _localStorageService.Get<List<ClaimReceivedDateTime>>(REASSIGNED_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, true);
            if (storedNewClaimsThatTriggeredNewClaimsNotification != null && storedNewClaimsThatTriggeredNewClaimsNotification.Any()) _newClaimsThatTriggeredNewClaimsNotification.AddRange(storedNewClaimsThatTriggeredNewClaimsNotification);
            if (storedReassignedClaimsThatTriggeredNewClaimsNotification != null && storedReassignedClaimsThatTriggeredNewClaimsNotification.Any()) _reassignedClaimsThatTriggeredNewClaimsNotification.AddRange(storedReassignedClaimsThatTriggeredNewClaimsNotification);
            UpdateSnackbarStatus();
            if (AppService.Connected)
            {
#pragma warning disable CS4014
                DialogService.ShowLoadingAsync();
#pragma warning restore CS4014
                _isInitialLoadingDialogActive = true;
                // This captures whether a device sync was already running when the dialog
                // appeared. If one was, only OnDeviceSyncCompleted hides the dialog. If not,
                // ViewAppearedAsync hides it.
                _initialDeviceSyncInProgress = _synchronizationService.IsDeviceSyncInProgress;
                _Log.LogInformation($"{nameof(Initialize)}: Showing loading dialog. Is initial sync in progress = {_initialDeviceSyncInProgress}");
            }

            return base.Initialize();
        }

        /// <summary>
        /// Show new Claim Snackbar if there are new claims/reassigned claims (including ones on the device) that have not yet been viewed. set new claims/reassigned cliams to viewed for the current user
        /// Show tap to refresh Snackbar if new claims/reassigned claims that users application knows about exceeded timeout
        /// Show last selected claim to compare if claim panel is open
        /// Show no claims if there are no claims
        /// </summary>
        private void UpdateSnackbarStatus(IList<Claim> claims = null)
        {
            // With no argument, the method works on a snapshot of AllClaims. A null list and an
            // empty list then behave the same way.
            claims ??= AllClaims.ToList();
            // This drops every tracked new claim that is no longer present or no longer in the New
            // state, so it stops holding the NewClaims snackbar open.
            _newClaimsThatTriggeredNewClaimsNotification.RemoveAll(newClaim =>
            {
                var claim = claims.FirstOrDefault(c => c.Id == newClaim.Id);
                return claim == null ? true : claim.ClaimProgress() != ClaimProgress.New;
            });
            // This applies the same pruning to reassigned claims that left the Reassigned state or
            // disappeared.
            _reassignedClaimsThatTriggeredNewClaimsNotification.RemoveAll(newClaim =>
            {
                var claim = claims.FirstOrDefault(c => c.Id == newClaim.Id);
                return claim == null ? true : claim.ClaimProgress() != ClaimProgress.Reassigned;
            });
            // All returns true on an empty list, so with nothing tracked the result is
            // TapToRefresh. For example, entries received 40 s and 10 s ago fail the test and give
            // NewClaims. Twenty seconds later both are at least 30 s old, so the result is
            // TapToRefresh and the timer stops.
            if (_newClaimsThatTriggeredNewClaimsNotification.All(newClaim => (DateTime.UtcNow - newClaim.ReceivedAt) >= _newClaimsSnackbarVisibleTime))
            {
                Snackbar = SnackbarStatus.TapToRefresh;
                _timer?.Stop();
            }
            else
            {
                Snackbar = SnackbarStatus.NewClaims;
            }
            // Claims without an Id cannot be tracked, so the loops below skip them even though
            // they are in the New or Reassigned state.
            var newClaims = claims.Where(c => c.ClaimProgress() == ClaimProgress.New).ToList();
            var reassignedClaims = claims.Where(c => c.ClaimProgress() == ClaimProgress.Reassigned).ToList();
            var showedReassignedAlert = false;
            // A reassigned claim is recorded the first time it is seen. Because the list is
            // persisted, the alert is not repeated for that claim across launches.
            foreach (var reassignedClaim in reassignedClaims)
            {
                if (_reassignedClaimsThatTriggeredNewClaimsNotification.All(nc => reassignedClaim.Id != nc.Id))
                {
                    if (reassignedClaim.Id.HasValue)
                    {
                        _reassignedClaimsThatTriggeredNewClaimsNotification.Add(new ClaimReceivedDateTime { Id = reassignedClaim.Id.Value, ReceivedAt = DateTime.UtcNow });
                        showedReassignedAlert = true;
                    }
                }
            }

            if (showedReassignedAlert)
            {
                // This is not awaited. One dialog covers every claim reassigned in this pass. This
                // method can also run from the timer's Elapsed event, which is marshalled to the
                // UI thread.
                DialogService.AlertAsync(AppResources.DialogClaimReassignedMessage, AppResources.DialogClaimReassignedTitle, AppResources.DialogClaimReassignedButton);
            }

            var alreadyStartedNewClaimsSnackbarTimer = false;
            // Only the first newly seen claim in a pass restarts the timer. Every newly seen claim
            // still gets its own first-seen timestamp.
            foreach (var newClaim in newClaims)
            {
                if (_newClaimsThatTriggeredNewClaimsNotification.All(nc => newClaim.Id != nc.Id))
                {
                    if (newClaim.Id.HasValue)
                    {
                        _newClaimsThatTriggeredNewClaimsNotification.Add(new ClaimReceivedDateTime { Id = newClaim.Id.Value, ReceivedAt = DateTime.UtcNow });
                        if (!alreadyStartedNewClaimsSnackbarTimer)
                        {
                            Snackbar = SnackbarStatus.NewClaims;
                            StartNewClaimSnackbarTimer();
                            alreadyStartedNewClaimsSnackbarTimer = true;
                        }
                    }
                }
            }

            // Both lists are saved after each recompute, including the pruning done above.
            // Initialize and the constructor read them back.
            _localStorageService.Put(NEW_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, _newClaimsThatTriggeredNewClaimsNotification, true);
            _localStorageService.Put(REASSIGNED_CLAIMS_THAT_TRIGGERED_NEW_CLAIMS_NOTIFICATION, _reassignedClaimsThatTriggeredNewClaimsNotification, true);


            // These checks come last so that they override the new-claim result. An open panel
            // wins first. Next come an empty list and a list where every claim's status maps to
            // Closed, and both show NoClaims.
            if (IsClaimPanelOpen)
            {
                Snackbar = SnackbarStatus.CompareClaims;
            }
            else if (!claims.Any())
            {
                Snackbar = SnackbarStatus.NoClaims;
            }
            else if (claims.Select(s => s.StatusId.ToStatus()).ToHashSet().SetEquals(new HashSet<ClaimStatusId>() { ClaimStatusId.Closed }))
            {
                Snackbar = SnackbarStatus.NoClaims;
            }
            return;

        }

        /// <summary>
        /// This restarts a 30-second countdown on each call. Stopping an enabled timer before
        /// starting it resets the countdown instead of keeping the earlier deadline. The timer's
        /// default auto-reset makes it fire repeatedly until UpdateSnackbarStatus stops it.
        /// </summary>
        private void StartNewClaimSnackbarTimer()
        {
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(_newClaimsSnackbarVisibleTime.TotalMilliseconds);
                // Elapsed fires on a thread-pool thread, so the handler marshals to the UI
                // thread. The handler is attached only once because the timer is created only
                // once.
                _timer.Elapsed += (_, _) => MainThread.BeginInvokeOnMainThread(() => UpdateSnackbarStatus());
            }
            if (_timer.Enabled) _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// On return to the foreground, open dialogs are cancelled and location permission is
        /// checked again. A newly granted permission loads claims and frames the map. A denied one
        /// shows the overlay and clears the flag, so a later grant reloads everything.
        /// </summary>
        private void _AppService_DidEnterForeground(object sender, EventArgs e)
        {
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                DialogService.CancelAll();
                var isLocationPermissionAccepted = await GetLocationPermissions();
                if (isLocationPermissionAccepted)
                {
                    if (!_locationPermissionAccepted)
                    {
                        await OnPermissionAccepted();
                    }
                    // else ignore since claims are already loaded and a user is probably switching between apps
                    // NOTE: claims may have updated on background
                }
                else
                {
                    OverlayVisible = true;
                    _locationPermissionAccepted = false;
                }
            });
        }

        /// <summary>
        /// The panel is closed if the selected claim was cleared elsewhere while the page was
        /// hidden. The sync-completed handler attached here is removed in ViewDisappearing.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            if (ClaimsService.SelectedClaim == null)
            {
                CloseClaimPanel();
            }
            _synchronizationService.DeviceSyncCompleted += OnDeviceSyncCompleted;
        }

        /// <summary>
        /// This runs the permission check and claim refresh once per appearance cycle, guarded by
        /// _isViewAppearing. Whatever happens, the finally block may hide the loading dialog that
        /// Initialize showed.
        /// </summary>
        public override async Task ViewAppearedAsync()
        {
            try
            {
                await base.ViewAppearedAsync();
                if (!_isViewAppearing)
                {
                    // this method can be called while we are still waiting for user input to continue - for example if a user is taking too long to upload a picture
                    // ignore if we are already in the process of initialization
                    _isViewAppearing = true;
                    // ViewDisappeared removes this handler, so pushed claim updates force a reload
                    // only while the page is visible.
                    _claimsService.UpdateReceived += OnClaimUpdateReceived;
                    OnPropertyChanged(nameof(IsSelectedClaimEditable));
                    await MauiThreadDispatcher.DispatchAsync(async () =>
                    {
                        var currentLocationPermissionAccepted = await GetLocationPermissions();
                        if (currentLocationPermissionAccepted)
                        {
                            if (!_locationPermissionAccepted)
                            {
                                await OnPermissionAccepted();
                            }
                            else // is already accepted 
                            {
                                var lastClaimsUpdateDateTime = _localStorageService.Get<DateTime?>(AppConstants.LAST_CLAIMS_UPDATE_DATETIME);
                                // If the permission was already granted, a forced reload happens
                                // only when no last-update time is stored or the last update is at
                                // least an hour old. For example, 45 minutes gives a normal update
                                // and 2 hours gives a forced one.
                                var force = lastClaimsUpdateDateTime == null || DateTime.UtcNow - lastClaimsUpdateDateTime >= TimeSpan.FromHours(1);
                                await UpdateClaims(force);
                            }
                        }
                        // These run whether or not permission was granted. A denied permission
                        // shows the overlay, and the guard is released so that the next appearance
                        // can check again.
                        _locationPermissionAccepted = currentLocationPermissionAccepted;
                        OverlayVisible = !_locationPermissionAccepted;
                        _isViewAppearing = false;
                    });
                }
            }
            finally
            {
                _Log.LogInformation($"ViewAppearedAsync: View appeared.");

                // The dialog is hidden here only when no device sync was running at Initialize.
                // Otherwise OnDeviceSyncCompleted hides it.
                if (!_initialDeviceSyncInProgress && _isInitialLoadingDialogActive)
                {
                    _Log.LogInformation($"ViewAppearedAsync: Hide loading dialog.");
                    await DialogService.HideLoadingAsync();
                    _isInitialLoadingDialogActive = false;
                }
            }
        }
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _synchronizationService.DeviceSyncCompleted -= OnDeviceSyncCompleted;
        }

        /// <summary>
        /// The handler ignores a missing payload and unassigned-claim notifications, and returns to
        /// the map on a thread-pool task. If the claims service reports pending or running updates,
        /// the claim is not selected here. UpdateClaims calls ResolveClaimNotificationInteraction
        /// after it has loaded the claims.
        /// </summary>
        private void OnUserInteractedWithNotification(object sender, (NotificationType, BasePayload)? e)
        {
            //this bubbles to the behavior which then navigates back, we need to resolve the claim notification
            Task.Run(async () =>
            {
                if (e == null || e.Value.Item1 == NotificationType.ClaimUnassignedNotification) return; // handled by behaviors 
                await NavigationService.GoBackAsync(Routes.Map);
                if (ClaimsService.UpdateState != ClaimUpdateState.NoUpdates)
                    return;
                await ResolveClaimNotificationInteraction();
            });
        }

        /// <summary>
        /// We need to pre-select the claim if a user taps on a claim notification, we do not need to select the claim if they go back
        /// </summary>
        private async Task ResolveClaimNotificationInteraction()
        {
            using var __ = _Log.LogInOut();
            try
            {
                // This pops the last tapped notification. A sync result notification opens the
                // offline page only when the sync did not succeed. A claim notification selects
                // the matching claim from AllClaims, and a rejection notification then also opens
                // the rejection details page.
                var lastInteractedClaim = AppService.GetLastInteractedNotification(popResult: true);
                if (lastInteractedClaim != null)
                {
                    if (lastInteractedClaim.Value.Item1 == NotificationType.TneSyncNotification && lastInteractedClaim.Value.Item2 is TneSyncPayload tneSyncPayload)
                    {
                        if (!tneSyncPayload.Success)
                        {
                            await ShowOffLineTne();   // tne sync has failed or partially
                        }
                        return;
                    }
                    if (lastInteractedClaim.Value.Item2 is not BaseClaimPayload cp) return; // received some other notification type
                    // If the claim is not in AllClaims, the match is null. OpenClaimPanel then
                    // records a failure event and does not open the panel.
                    var claim = AllClaims.FirstOrDefault(s => s.Id == cp.ClaimId);
                    await OpenClaimPanel(claim);
                    if (lastInteractedClaim.Value.Item1 == NotificationType.ClaimRejectedNotification)
                    {
                        await NavigationService.GoToAsync("RejectionDetailsPage");
                    }
                }
            }
            catch (Exception ex)
            {
                DialogService.AlertAsync(ex.Message, "", "OK");
            }
        }

        /// <summary>
        /// Pushed claim updates trigger a forced reload on a thread-pool task. UpdateClaims
        /// marshals its collection changes back to the main thread.
        /// </summary>
        private void OnClaimUpdateReceived(object sender, BaseClaimPayload e)
        {
            Task.Run(() => UpdateClaims(force: true));
        }

        public override void ViewDisappeared()
        {
            _claimsService.UpdateReceived -= OnClaimUpdateReceived;
            base.ViewDisappeared();
        }
        /// <summary>
        /// This only records an analytics event for the legend being opened or closed, with no
        /// change to view state.
        /// </summary>
        public void LegendToggled(bool opened)
        {
            string mapAnalyticsAction = opened ? AnalyticsHelper.AAction.MapLegendOpen : AnalyticsHelper.AAction.MapLegendClose;
            string mapAnalyticsLabel = opened ? "User opened map legend" : "User close map legend";
            AppInsightsService.TrackEvent("MAP", mapAnalyticsAction,
                    mapAnalyticsLabel);
        }

        /// <summary>
        /// This frames the map around every claim plus the device's last known location, and does
        /// nothing if either is missing. For example, latitudes 40, 41 and 42 give a centre of 41
        /// and a span of 2. Points that all coincide give zero spans.
        /// </summary>
        private async Task UpdateMapLocation()
        {
            var location = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLastKnownLocationAsync();

            if (AllClaims.Count > 0 && location != null)
            {
                var allLocations = new List<Claim>(AllClaims) { new Claim { Latitude = location.Latitude, Longitude = location.Longitude } };

                var maxLat = allLocations.Max(s => s.Latitude);
                var minLat = allLocations.Min(s => s.Latitude);

                var maxLong = allLocations.Max(s => s.Longitude);
                var minLong = allLocations.Min(s => s.Longitude);

                MapVisibleRegion = new CoreMapSpan((maxLat + minLat) * 0.5, (maxLong + minLong) * 0.5, maxLat - minLat, maxLong - minLong);
            }
        }

        /// <summary>
        /// This shows a loading dialog, opens the panel and makes the claim the selected one. When
        /// the claim changes, it raises change notifications for the panel's derived properties,
        /// then prepares the media service for that claim id. A null claim or one without an Id
        /// records a failure event and leaves the panel closed.
        /// </summary>
        public async Task OpenClaimPanel(Claim claim)
        {
            AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Map, AnalyticsHelper.AAction.MapClaimSelection,
                "Sent when a user taps a pin/claim on the map");
            try
            {
                await DialogService.ShowLoadingAsync();
                if (claim == null || !claim.Id.HasValue)
                {
                    AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Map, AnalyticsHelper.AAction.MapClaimSummaryFail);
                    await DialogService.HideLoadingAsync();
                    return;
                }
                // Setting this flag recomputes the snackbar, which then shows CompareClaims.
                IsClaimPanelOpen = true;
                // Reselecting the current claim skips the assignment and the property
                // notifications, but the media service is still initialized again.
                if (claim.Id != _claimsService.SelectedClaim?.Id)
                {
                    _claimsService.SelectedClaim = claim;

                    OnPropertyChanged(nameof(SelectedClaimCallButtonTitle));
                    OnPropertyChanged(nameof(SelectedClaimEmailButtonTitle));
                    OnPropertyChanged(nameof(IsSelectedClaimEditable));
                }
                if (_claimsService.SelectedClaim != null)
                    await _mediaService.Initialize(_claimsService.SelectedClaim.Id ?? Guid.Empty);
                AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Map, AnalyticsHelper.AAction.MapClaimSummaryLoad);
            }
            finally
            {
                await DialogService.HideLoadingAsync();
            }
        }

        /// <summary>
        /// The order matters here. Clearing SelectedListItem does not reopen the panel, because its
        /// setter only opens for a non-null value.
        /// </summary>
        public void CloseClaimPanel()
        {
            IsClaimPanelOpen = false;
            SelectedListItem = null;
            _claimsService.SelectedClaim = null;
        }

        private void NavigateToClaim()
        {
            OpenMap();
        }

        private void OpenMap()
        {
            _mapNavigator.NavigateToClaimAsync(ClaimsService.SelectedClaim);
        }

        /// <summary>
        /// This dials the insured's phone number for the selected claim, passing the claim's error
        /// text and an analytics tuple to the dialer. Both values come through null-conditional
        /// calls, so they are null when no claim is selected.
        /// </summary>
        private void OpenPhone()
        {
            var phoneNumber = ClaimsService.SelectedClaim?.InsuredPhoneByLOB();
            _phoneDialer.Call(phoneNumber, ClaimsService.SelectedClaim?.InsuredPhoneErrorByLOB(), new ValueTuple<string, string, string>("CONTACT", AnalyticsHelper.AAction.MapClaimsSummaryPhoneLaunch, "When a user launches email from the Claim Summary view"));
        }

        /// <summary>
        /// Navigation failures are logged and not shown to the user.
        /// </summary>
        private async Task OpenDetailsPage()
        {
            try
            {
                var nextPage = Routes.ClaimDetails;
                await NavigationService.GoToAsyncWithLoading(DialogService, nextPage);
            }
            catch (Exception ex)
            {
                _Log.LogException(nameof(MapViewModel), $"Next Page = ClaimDetailsPage", ex);
            }
        }

        private void OpenSettings()
        {
            AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Permission,
                AnalyticsHelper.AAction.PermissionSettingsOpen,
                "User opened settings to enable location services after previously denying permission.");
            _permissionService.OpenAppSettings();
        }

        /// <summary>
        /// This returns without feedback for the two statuses that make a claim non-editable. It
        /// alerts when storage is too low for a new photo. It opens the capture page only when a
        /// camera exists and permission is granted; otherwise it does nothing.
        /// </summary>
        private async Task TakePicture()
        {
            if ((ClaimsService.SelectedClaimStatus == ClaimStatusId.FieldReportComplete) || (ClaimsService.SelectedClaimStatus == ClaimStatusId.Accepted))
            {
                return;
            }
            if (!_localStorageService.HasSpaceForNewPhoto(AppConstants.NEW_PHOTO_SIZE))
            {
                await DialogService.AlertAsync(AppResources.NotEnoughStorageSpace, AppResources.Error, AppResources.Ok);
                return;

            }
            AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Inspection, AnalyticsHelper.AAction.DetailsCamera,
                "When a user launches the camera from Claim Details");
            try
            {
                var arePermissionsGranted = await _photoCaptureService.IsPermissionsGranted();
                // The permission check returns a nullable bool, so only an explicit true counts as
                // granted.
                if (_photoCaptureService.IsCameraAvailable() && arePermissionsGranted == true)
                {
                    if (ClaimsService.SelectedClaim.Id != null)
                        await _mediaService.Initialize(ClaimsService.SelectedClaim.Id ?? Guid.Empty);
                    await NavigationService.GoToAsync(Routes.PhotoCapturePage);
                }
            }
            catch (Exception ex)
            {
                _Log.LogDebugException(nameof(MapViewModel), $"Failed to take picture - ClaimId: {_claimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}", ex);
                await DialogService.AlertAsync(ex.Message, AppResources.Error, AppResources.Ok);
            }
        }

        /// <summary>
        /// Rejected claims go to the rejection details page, and every other status goes to the
        /// field report.
        /// </summary>
        private async Task OpenFieldReportPage()
        {
            if (ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected)
            {
                await NavigationService.GoToAsync("RejectionDetailsPage");
            }
            else
            {
                AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.Inspection,
                    AnalyticsHelper.AAction.DetailsFieldReport,
                    "When a user navigates to the Field Report");

                await NavigationService.GoToAsync("FieldReportPage");
            }
        }

        private async Task About()
        {
            AppInsightsService.TrackEvent(AnalyticsHelper.ACategory.MyProfile, AnalyticsHelper.AAction.MyProfilePage);
            await NavigationService.GoToAsync(Routes.AccountPage);
        }

        /// <summary>
        /// UpdateClaims catches its own exceptions, so the loading dialog is hidden even when the
        /// refresh fails.
        /// </summary>
        private async Task RefreshClaims()
        {
            await DialogService.ShowLoadingAsync();
            await UpdateClaims(true);
            await DialogService.HideLoadingAsync();
        }

        /// <summary>
        /// This asks for when-in-use location permission through the permission service. The
        /// service shows the ask and go-to-settings messages and sends the analytics events in
        /// these arguments, then returns whether the permission was obtained.
        /// </summary>
        private async Task<bool> GetLocationPermissions()
        {
            var permissionArgs = new TryAcquirePermissionArgs<Microsoft.Maui.ApplicationModel.Permissions.LocationWhenInUse>
            {
                AskPermissionsMessage = AppResources.LocationPermissionMessage,
                AskPermissionsHeader = AppResources.LocationPermissionHeader,

                AnalyticsPreAskPermissionsCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsPreAskPermissionsAction = AnalyticsHelper.AAction.PermissionRequestOpened,
                AnalyticsPreAskPermissionsLabel = "Upon first login user is asked for permission for the app to use location services",

                AnalyticsAskPermissionsCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsAskPermissionsAction = AnalyticsHelper.AAction.PermissionAlert1Allowed,
                AnalyticsAskPermissionsLabel = "User allowed permission for app to use location services",

                AnalyticsAskPermissionsCancelledCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsAskPermissionsCancelledAction = AnalyticsHelper.AAction.PermissionAlert1Denied,
                AnalyticsAskPermissionsCancelledLabel = "User denied permission for app to use location services",

                AnalyticsPermissionsGrantedCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsPermissionsGrantedAction = AnalyticsHelper.AAction.PermissionAlert2Allowed,
                AnalyticsPermissionsDeniedCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsPermissionsDeniedAction = AnalyticsHelper.AAction.PermissionAlert2Denied,

                GoToSettingsMessage = AppResources.LocationPermissionDeniedMessage,
                GoToSettingsHeader = AppResources.LocationPermissionDeniedHeader,

                AnalyticsSettingsCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsSettingsAction = AnalyticsHelper.AAction.PermissionAlert3Allowed,
                AnalyticsSettingsCancelledCategory = AnalyticsHelper.ACategory.Permission,
                AnalyticsSettingsCancelledAction = AnalyticsHelper.AAction.PermissionAlert3Allowed
            };

            return await _permissionService.TryAcquirePermission(permissionArgs);
        }

        /// <summary>
        /// Claims must load before UpdateMapLocation, because the framing reads AllClaims.
        /// </summary>
        private async Task OnPermissionAccepted()
        {
            _locationPermissionAccepted = true;
            ShowUserLocationOnMap = true;
            OverlayVisible = false;
            await UpdateClaims(force: true);
            await UpdateMapLocation();
        }

        /// <summary>
        /// This picks whether to force a reload, fetches claims and publishes them. When an update
        /// is already in progress, force is turned off. Otherwise a pending update forces a reload.
        /// A non-success result leaves AllClaims untouched. Any exception is logged and swallowed,
        /// so callers always continue.
        /// </summary>
        private async Task UpdateClaims(bool force)
        {
            _Log.LogInformation($"{nameof(UpdateClaims)}: Updating claims - force = {force}");
            try
            {
                var updateState = _claimsService.UpdateState;
                if (updateState == ClaimUpdateState.InProgress)
                {
                    force = false;
                }
                else
                {
                    force = force || updateState == ClaimUpdateState.HasUpdates;
                }
                var result = await _claimsService.UpdateClaims(force);

                // whether highlight all map markers or claim number bubble on map after search is finished
                Helpers.SyncHelper.ClaimSyncAttemptAppearedEvent.Set();

                // delay, so we can see the result of map markers or claim number bubble highlight
                await Task.Delay(300);

                if (result.Status != ServiceResultStatus.Success)
                {
                    return; // error or canceled
                }
                // This tells the claims service that the fetched result has been applied before
                // the view model publishes it.
                await _claimsService.UpdatedApplied();
                var claims = result.Payload ?? new List<Claim>();
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Replacing AllClaims comes before the snackbar recompute and the pin redraw,
                    // because both read the current collection.
                    AllClaims = new ObservableCollection<Claim>(claims);
                    UpdateSnackbarStatus();
                    AddClaimsToMapAction?.Invoke();
                    await ResolveClaimNotificationInteraction();    // a claim is pre-selected if a user taps on a claim notification, must come after adding claims to map
                });
            }
            catch (Exception ex)
            {
                _Log.LogDebugException(nameof(MapViewModel), $"Failed to update claims - ClaimId: {_claimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}", ex);
            }
            finally
            {
                _Log.LogInformation("UpdateClaims: Claims updated.");
            }
        }

        /// <summary>
        /// This is the persisted record of when a claim was first seen as new or reassigned. It is
        /// stored in local storage as part of the two lists.
        /// </summary>
        private sealed class ClaimReceivedDateTime
        {
            public Guid Id { get; init; }
            public DateTime ReceivedAt { get; init; }
        }

        #region initial device sync

        /// <summary>
        /// These two flags track the loading dialog shown in Initialize. They decide whether
        /// ViewAppearedAsync or OnDeviceSyncCompleted hides it.
        /// </summary>
        private bool _initialDeviceSyncInProgress;
        private bool _isInitialLoadingDialogActive;

        /// <summary>
        /// This hides the loading dialog from Initialize only when a device sync was already
        /// running at that moment and the dialog is still showing. It then clears the sync flag, so
        /// any later appearance can hide a dialog that is still active.
        /// </summary>
        private async void OnDeviceSyncCompleted(object sender, EventArgs args)
        {
            _Log.LogInformation($"{nameof(OnDeviceSyncCompleted)}: sync in progress = {_initialDeviceSyncInProgress}");

            if (_initialDeviceSyncInProgress && _isInitialLoadingDialogActive)
            {
                _Log.LogInformation($"{nameof(OnDeviceSyncCompleted)}: Hide loading dialog.");
                await DialogService.HideLoadingAsync();
                _isInitialLoadingDialogActive = false;
            }

            _initialDeviceSyncInProgress = false;
        }


        #endregion
    }
}
