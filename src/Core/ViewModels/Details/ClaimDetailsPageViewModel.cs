/*
 * Drives the claim details page and its first contact, actual inspection and gross initial
 * estimate values. It decides which of these values can still be captured, and it opens the detail
 * pages and the CaptureTimeNotesExpense page. When submit state or connectivity changes,
 * UpdateEditableFields runs on a background task and reloads the claim's TNE entries. It then
 * recomputes editability on the UI thread. Each Has... helper prefers the value on the selected
 * claim and falls back to a matching cached entry, so the entries must be loaded first.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels.ActivityLog;
using Lightning.MAUI.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using System;

namespace Lightning.MAUI.Core.ViewModels.Details;

public class ClaimDetailsPageViewModel : BaseClaimDetailsPageViewModel
{
    /// <summary>
    /// The list is rebuilt on every read. The activity log item is always present. The CaptureTne
    /// item is added unless the claim is closed. The toolbox item is added only when settings
    /// enable it and the claim is neither reassigned nor closed. Example: an open claim with the
    /// toolbox disabled gives two items.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions =>
        [
        _MenuItemFactory.ActivityLogMenuItem,
        .. (ClaimsService.SelectedClaimStatus != ClaimStatusId.Closed ? [_MenuItemFactory.CaptureTneMenuItem] : new MenuItem[0]),
        .. (AppSettingsService.CoreApplicationSettings.IsToolBoxEnabled &&
            ClaimsService.SelectedClaimStatus != ClaimStatusId.Reassigned &&
            ClaimsService.SelectedClaimStatus != ClaimStatusId.Closed
            ? new[] { _MenuItemFactory.ToolBoxMenuItem }
            : new MenuItem[0])
        ];

    public override string PageName => AppResources.ClaimDetailPageTitle;

    public Action<bool> InspectionDatePickerFocusAction { private get; set; }

    /// <summary>
    /// The value is computed from claim status and not stored, which is why ViewAppeared raises its
    /// notification explicitly.
    /// </summary>
    public string NeedEdits => ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected
        ? AppResources.NeedEdits
        : string.Empty;

    private bool _isEditable;
    public bool IsEditable
    {
        get { return _isEditable; }
        set
        {
            _isEditable = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private bool _isFirstContactEnabled;
    private bool _isActualInspectionDateEnabled;
    private bool _isGrossInitialEstimateDateEnabled;
    private bool _isGrossInitialEstimateValueEnabled;

    public bool IsFirstContactEnabled
    {
        get { return _isFirstContactEnabled; }
        set
        {
            _isFirstContactEnabled = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    public bool IsActualInspectionDateEnabled
    {
        get { return _isActualInspectionDateEnabled; }
        set
        {
            _isActualInspectionDateEnabled = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    public bool IsGrossInitialEstimateDateEnabled
    {
        get { return _isGrossInitialEstimateDateEnabled; }
        set
        {
            _isGrossInitialEstimateDateEnabled = value;
            OnPropertyChanged();
        }
    }

    public bool IsGrossInitialEstimateValueEnabled
    {
        get { return _isGrossInitialEstimateValueEnabled; }
        set
        {
            _isGrossInitialEstimateValueEnabled = value;
            OnPropertyChanged();
        }
    }

    private DateTime? _firstContactDate;
    public DateTime? FirstContactDate
    {
        get { return _firstContactDate; }
        set
        {
            _firstContactDate = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    /// <summary>
    /// Pending becomes true only when the value comes from a local TNE entry rather than from the
    /// claim. It starts true until HasFirstContactDate runs.
    /// </summary>
    private bool _isFirstContactDatePending = true;
    public bool IsFirstContactDatePending
    {
        get { return _isFirstContactDatePending; }
        set
        {
            _isFirstContactDatePending = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private DateTime? _inspectionDate;
    public DateTime? InspectionDate
    {
        get { return _inspectionDate; }
        set
        {
            _inspectionDate = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private bool _inspectionDatePending = true;
    public bool InspectionDatePending
    {
        get { return _inspectionDatePending; }
        set
        {
            _inspectionDatePending = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private DateTime? _grossInitialEstimateDate;
    public DateTime? GrossInitialEstimateDate
    {
        get { return _grossInitialEstimateDate; }
        set
        {
            _grossInitialEstimateDate = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private decimal? _grossInitialEstimate;
    public decimal? GrossInitialEstimate
    {
        get { return _grossInitialEstimate; }
        set
        {
            _grossInitialEstimate = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private bool _isGrossInitialEstimatePending = true;
    public bool IsGrossInitialEstimatePending
    {
        get { return _isGrossInitialEstimatePending; }
        set
        {
            _isGrossInitialEstimatePending = value;
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    private AsyncRelayCommand _openActualInspectionDateCommand;
    private AsyncRelayCommand _openFieldReportPageCommand;
    private AsyncRelayCommand _openPolicyDetailsPageCommand;
    private AsyncRelayCommand _openInsurerDetailsPageCommand;
    private AsyncRelayCommand _firstContactCommand;
    private AsyncRelayCommand _grossInitialEstimateCommand;

    /// <summary>
    /// Each command is created on first read and cached in its backing field, so bindings get the
    /// same instance every time.
    /// </summary>
    public AsyncRelayCommand FieldReportPageCommand => _openFieldReportPageCommand ?? (_openFieldReportPageCommand = new AsyncRelayCommand(OpenFieldReportPage));
    /// <summary>
    /// Opens the capture page preset to the actual inspection activity. The command can run only
    /// while that field is enabled.
    /// </summary>
    public AsyncRelayCommand OpenActualInspectionDateCommand => _openActualInspectionDateCommand ?? (_openActualInspectionDateCommand = new AsyncRelayCommand(
        execute: async () => { await CaptureTne(ActivityCode.ActualInspectionDate); },
        canExecute: () => IsActualInspectionDateEnabled));
    public AsyncRelayCommand OpenPolicyDetailsPageCommand => _openPolicyDetailsPageCommand ?? (_openPolicyDetailsPageCommand = new AsyncRelayCommand(OpenPolicyDetailsPage));
    public AsyncRelayCommand OpenInsurerDetailsPageCommand => _openInsurerDetailsPageCommand ?? (_openInsurerDetailsPageCommand = new AsyncRelayCommand(OpenInsurerDetailsPage));
    public AsyncRelayCommand FirstContactCommand => _firstContactCommand ?? (_firstContactCommand = new AsyncRelayCommand(
        execute: async () => { await CaptureTne(ActivityCode.FirstContact); },
        canExecute: () => IsFirstContactEnabled));
    /// <summary>
    /// Can run if either the estimate date or the estimate value may still be captured.
    /// </summary>
    public AsyncRelayCommand GrossInitialEstimateCommand => _grossInitialEstimateCommand ?? (_grossInitialEstimateCommand = new AsyncRelayCommand(
        execute: async () => { await CaptureTne(ActivityCode.GrossInitialEstimate); },
        canExecute: () => IsGrossInitialEstimateDateEnabled || IsGrossInitialEstimateValueEnabled));

    protected ITneEntryService _tneEntryService;
    protected IActivityLogService _activityLogService;
    protected IAppSettings _appSettings;
    private IList<TneEntry> _tneEntries;
    /// <summary>
    /// Guards UpdateEditableFields against overlapping runs. A call that arrives during a run
    /// returns at once instead of queuing.
    /// </summary>
    private bool _isUpdatingEditableFields;

    public ClaimDetailsPageViewModel(
        ITneEntryService tneEntryService,
        IActivityLogService activityLogService,
        IAppSettings appSettings)
    {
        _tneEntryService = tneEntryService;
        _activityLogService = activityLogService;
        _appSettings = appSettings;
    }

    public override string DetailsCommandText => AppResources.TapToRefreshClaims;

    /// <summary>
    /// Editing requires a claim that is neither submitted, accepted nor rejected. On top of that,
    /// each capture field needs its value to be missing and needs either EnableTneOffline or a
    /// connection. Example: an editable claim with no first contact while offline gets
    /// IsFirstContactEnabled true only if EnableTneOffline is set.
    /// </summary>
    private async Task UpdateEditableFields()
    {
        if (_isUpdatingEditableFields)
        {
            return;
        }

        try
        {
            _isUpdatingEditableFields = true;

            // This load must finish before the dispatch, because the Has... helpers search
            // _tneEntries whenever the claim lacks a value.
            await GetTneEntriesCache();

            await MauiThreadDispatcher.DispatchAsync(() =>
            {
                // IsEditable is assigned first because the four flags below read it.
                IsEditable = !IsSubmittedOrAccepted && ClaimsService.SelectedClaimStatus != ClaimStatusId.Rejected;
                
                // Each Has... call comes first in its && chain, so it always runs and fills its
                // date and pending properties even when IsEditable is false.
                IsFirstContactEnabled = !HasFirstContactDate() && IsEditable && (_appSettings.EnableTneOffline || Connected);
                IsActualInspectionDateEnabled = !HasInspectionDate() && IsEditable && (_appSettings.EnableTneOffline || Connected);
                IsGrossInitialEstimateDateEnabled = !HasGrossInitialEstimateDate() && IsEditable && (_appSettings.EnableTneOffline || Connected);
                // The value field stays enabled when the estimate is missing or zero, for example
                // 0m. The null-forgiving read happens only after HasGrossInitialEstimate returned
                // true, which means the estimate has a value.
                IsGrossInitialEstimateValueEnabled = (!HasGrossInitialEstimate() || GrossInitialEstimate!.Value == decimal.Zero)
                    && IsEditable && (_appSettings.EnableTneOffline || Connected);
            });
        }
        finally
        {
            // The flag is cleared in finally so that a failed load cannot leave every later update
            // skipped.
            _isUpdatingEditableFields = false;
        }
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        OnPropertyChangedUpdateSubmitStatus(nameof(NeedEdits));
    }

    ///<inheritdoc />
    protected override async Task OnDetailsSelected()
    {
        // The finally block hides the loading overlay even if the full claim refresh throws.
        await DialogService.ShowLoadingAsync();
        try
        {
            await ClaimsService.UpdateSelectedClaim(ClaimChangedValues.All);
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }
    }

    private async Task OpenFieldReportPage()
    {
        // The flag is set before the branch, so both the rejection details path and the field
        // report path see it.
        ClaimsService.IsFirstSubmit = true;
        // Rejected claims open rejection details instead of the field report. Only the field
        // report path records an analytics event.
        if (ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected)
            await NavigationService.GoToAsync("RejectionDetailsPage");
        else
        {
            AppInsightsService.TrackEvent("INSPECTION", "MAP_CLAIM_DETAILS_FIELD_REPORT", "When a user navigates to the Field Report");
            await NavigationService.GoToAsync("FieldReportPage");
        }
    }

    private async Task OpenPolicyDetailsPage()
    {
        await NavigationService.GoToAsync("PolicyDetailsPage");
    }

    private async Task OpenInsurerDetailsPage()
    {
        await NavigationService.GoToAsync("InsurerDetailsPage");
    }

    private async Task CaptureTne(ActivityCode activityCode)
    {
        // The activity code is passed as a navigation parameter keyed "ActivityCode", so the
        // capture page receives the chosen activity.
        await NavigationService.GoToAsync("CaptureTimeNotesExpensePage",
            true,
            new Dictionary<string, object>
            {
                [nameof(ActivityCode)] = activityCode
            });
    }

    protected override void SubmitStateChanged()
    {
        base.SubmitStateChanged();
        // UpdateEditableFields runs unawaited on the thread pool and sends its property changes
        // back through MauiThreadDispatcher.
        Task.Run(UpdateEditableFields);
    }

    protected override void OnConnectivityChanged()
    {
        base.OnConnectivityChanged();
        // Connectivity matters because, without EnableTneOffline, every capture flag depends on
        // Connected.
        Task.Run(UpdateEditableFields);
    }

    /// <summary>
    /// The result is stored in _tneEntries, which the Has... helpers read. UpdateEditableFields
    /// ignores the return value.
    /// </summary>
    private async Task<IList<TneEntry>> GetTneEntriesCache()
    {
        _tneEntries = await _tneEntryService.GetTneEntriesForClaim(
            ClaimsService.SelectedClaim.ClaimUniqueID);
        return _tneEntries;
    }

    /// <summary>
    /// The claim's value wins. Otherwise the first entry whose WorkCode equals the activity's
    /// numeric code, as produced by ToString("D"), supplies the date and marks it pending. With
    /// neither, the date is null, pending is false, and the method returns false.
    /// </summary>
    private bool HasFirstContactDate()
    {
        if (ClaimsService.SelectedClaim.FirstContactDate != null)
        {
            IsFirstContactDatePending = false;
            FirstContactDate = ClaimsService.SelectedClaim.FirstContactDate.Value;
        }
        else
        {
            var firstContactTne = _tneEntries.FirstOrDefault(x => x.WorkCode == ActivityCode.FirstContact.ToString("D"));
            IsFirstContactDatePending = firstContactTne != null;
            // Entry dates are converted with LocalDateTime, while the claim's own date is used as
            // stored.
            FirstContactDate = firstContactTne?.TransactionDate.LocalDateTime;
        }

        return FirstContactDate != null;
    }

    private bool HasInspectionDate()
    {
        if (ClaimsService.SelectedClaim.InspectionDate != null)
        {
            InspectionDatePending = false;
            InspectionDate = ClaimsService.SelectedClaim.InspectionDate;
        }
        else
        {
            var inspectionDateTne = _tneEntries.FirstOrDefault(x => x.WorkCode == ActivityCode.ActualInspectionDate.ToString("D"));
            InspectionDatePending = inspectionDateTne != null;
            InspectionDate = inspectionDateTne?.TransactionDate.LocalDateTime;
        }
        return InspectionDate != null;
    }

    private bool HasGrossInitialEstimate()
    {
        if (ClaimsService.SelectedClaim.GrossInitialEstimate != null)
        {
            IsGrossInitialEstimatePending = false;
            GrossInitialEstimate = ClaimsService.SelectedClaim.GrossInitialEstimate;
        }
        else
        {
            var grossInitialEstimateTne = _tneEntries.FirstOrDefault(x => x.WorkCode == ActivityCode.GrossInitialEstimate.ToString("D"));
            IsGrossInitialEstimatePending = grossInitialEstimateTne != null;
            // For the estimate, the entry's Amount is taken rather than its date.
            GrossInitialEstimate = grossInitialEstimateTne?.Amount;
        }
        return GrossInitialEstimate != null;
    }

    /// <summary>
    /// Unlike the other helpers, this one sets no pending flag. It matches the same work code as
    /// HasGrossInitialEstimate, so one entry can supply both the date and the amount.
    /// </summary>
    private bool HasGrossInitialEstimateDate()
    {
        if (ClaimsService.SelectedClaim.LastGIEUpdatedDate != null)
        {
            GrossInitialEstimateDate = ClaimsService.SelectedClaim.LastGIEUpdatedDate;
        }
        else
        {
            var initialEstimateDateTne = _tneEntries.FirstOrDefault(x => x.WorkCode == ActivityCode.GrossInitialEstimate.ToString("D"));
            GrossInitialEstimateDate = initialEstimateDateTne?.TransactionDate.LocalDateTime;
        }

        return GrossInitialEstimateDate != null;
    }
}
