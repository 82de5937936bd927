/*
 * Backs the field report page for the selected claim. It builds one flat row list, Items, from
 * three sources in a fixed order: form rows from the inspection service, static rows (the gallery
 * entry and, for FTE users, the partial submission switch), and error rows. It drives a full and a
 * partial submission flow. Each flow sets error marks on the rows, checks claim dates and the
 * gross initial estimate, and asks for confirmation. It then syncs media and creates the document,
 * updates the claim, clears the local inspection input and starts a background wait that resyncs
 * the claim. Initialize fills the rows once, ViewAppearing refreshes them on every appearance, and
 * ViewAppearedAsync switches on the loading overlay for later appearances.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Lightning.MAUI.Core.Contracts;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Resources;
using StringExtensions = Lightning.MAUI.Core.Extensions.StringExtensions;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public class FieldReportPageViewModel : BaseClaimDetailsPageViewModel
{
    /// <summary>
    /// Service references are assigned once in the constructor and never replaced afterwards.
    /// </summary>
    protected IInspectionService InspectionService;
    protected ISynchronizationService SynchronizationService;
    protected IDocumentationService DocumentationService;
    protected IMediaService MediaService;
    protected IUserService UserService;

    /// <summary>
    /// Form rows are rebuilt from InspectionService.FormsAndCompleteness by UpdateForms and
    /// Initialize, and they come first when RebuildItems concatenates the sources.
    /// </summary>
    private readonly ObservableCollection<FormItemViewModel> FormItems = new ObservableCollection<FormItemViewModel>();
    /// <summary>
    /// Filled only in Initialize: the gallery menu row, plus the partial submission row for FTE
    /// users on claims that are not TaskPlus.
    /// </summary>
    private readonly ObservableCollection<IFieldReportItem> StaticItems = new ObservableCollection<IFieldReportItem>();
    /// <summary>
    /// OnSubmitAsync replaces this collection with a new instance, while other paths clear or
    /// replace its contents in place. Each error builder yields a single row.
    /// </summary>
    private ObservableCollection<ReportErrorItemViewModel> ErrorItems { get; set; } = new();
    private IBackgroundTaskRunner _backgroundTaskRunner;

    private List<IFieldReportItem> _items = new List<IFieldReportItem>();
    private ILogger<FormItemViewModel> _logProvider;
    private readonly IActivityLogService _activityLogService;
    /// <summary>
    /// True while the user is in partial submission mode. It selects which rows
    /// ShowSubmitReportErrors inspects, and whether UpdateCanSubmitReportErrors mirrors form marks
    /// onto partial rows.
    /// </summary>
    private bool _isPartialSubmissionToggled;
    /// <summary>
    /// Stays false until the first ViewAppearedAsync, so the first ViewAppearing shows no overlay
    /// of its own and relies on the one Initialize shows.
    /// </summary>
    private bool _isInitialized;

    public FieldReportPageViewModel(IInspectionService inspectionService,
        ISynchronizationService synchronizationService,
        IDocumentationService documentationService,
        IMediaService mediaService,
        ILogger<FormItemViewModel> logProvider,
        IUserService userService,
        IActivityLogService activityLogService,
        IBackgroundTaskRunner backgroundTaskRunner)
    {
        InspectionService = inspectionService;
        SynchronizationService = synchronizationService;
        DocumentationService = documentationService;
        MediaService = mediaService;
        _logProvider = logProvider;
        UserService = userService;
        _activityLogService = activityLogService;
        _backgroundTaskRunner = backgroundTaskRunner;
    }

    public override string PageName => AppResources.FieldReportPageTitle;

    /// <summary>
    /// Holds one toggle per form description plus one for the gallery menu text. It is filled only
    /// for FTE users on claims that are not TaskPlus, and is otherwise empty.
    /// </summary>
    public ObservableCollection<PartialReportItemViewModel> PartialReportItems { get; } = new ObservableCollection<PartialReportItemViewModel>();

    /// <summary>
    /// RebuildItems assigns a copied list here rather than exposing the source collections. Changes
    /// to FormItems, StaticItems or ErrorItems therefore reach Items only on the next rebuild.
    /// </summary>
    public List<IFieldReportItem> Items
    {
        get => _items;
        set
        {
            _items = value;
            // Passes string.Empty instead of one property name, which under the
            // INotifyPropertyChanged convention means any property may have changed.
            OnPropertyChangedUpdateSubmitStatus(string.Empty);
        }
    }

    /// <summary>
    /// Items is replaced as a new list rather than changed in place: forms, then static items, then
    /// errors. Its setter raises the change notification, and that only fires on assignment.
    /// </summary>
    private void RebuildItems() =>
        Items = new List<IFieldReportItem>(new AddOnlyList<IFieldReportItem>(FormItems.Concat(StaticItems).Concat(ErrorItems)));

    /// <summary>
    /// Each read builds a new collection, so a change to the toolbox setting shows up the next time
    /// the menu is read.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions
    {
        get
        {
            var menuOptions = new ObservableCollection<MenuItem>
            {
                _MenuItemFactory.ActivityLogMenuItem,
                _MenuItemFactory.CaptureTneMenuItem,
            };

            if (AppSettingsService.CoreApplicationSettings.IsToolBoxEnabled)
            {
                menuOptions.Add(_MenuItemFactory.ToolBoxMenuItem);
            }

            return menuOptions;
        }
    }

    /// <summary>
    /// Also built anew on every read; the header only offers the call-insured action.
    /// </summary>
    public override ObservableCollection<MenuItem> ClaimHeaderOptions =>
        new()
        {
            _MenuItemFactory.CallInsuredMenuItem
        };

    public bool IsPartialSubmissionToggled
    {
        get => _isPartialSubmissionToggled;
        set
        {
            SetProperty(ref _isPartialSubmissionToggled, value);
        }
    }

    /// <summary>
    /// True when at least one partial row is toggled; an empty PartialReportItems gives false.
    /// </summary>
    private bool HasPartialReportToggled => PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled) != null;

    // Commands
    public ICommandExt SubmitPartialReportCommand => new CommandExt(() => Task.Run(OnSubmitPartialReportSelected));

    /// <summary>
    /// Each read of these command properties creates a new command object.
    /// </summary>
    public AsyncRelayCommand CancelPartialReportCommand => new AsyncRelayCommand(OnCancelPartialReportSelected);

    /// <summary>
    /// Enters the partial flow at OnPartialSubmitAsync, past the row marks and claim date and
    /// estimate gates that OnSubmitPartialReportSelected applies first.
    /// </summary>
    public AsyncRelayCommand PartialSubmitCommand => new AsyncRelayCommand(OnPartialSubmitAsync);

    /// <summary>
    /// Reading this property has side effects: unless the claim is already submitted or accepted,
    /// it clears the error rows and recomputes every error mark before returning the connection
    /// state.
    /// </summary>
    public override bool CanSubmit
    {
        get
        {
            Log($"Submit: {(HasPartialReportToggled ? "Partial" : "Full")} "
                + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                + $"- ServiceTypeCode: {ClaimsService?.SelectedClaim?.ServiceTypeCode} "
                + $"- StatusId: {ClaimsService?.SelectedClaim?.StatusId.ToStatus()} "
                + $"- Connected: {Connected}");

            if (IsSubmittedOrAccepted && (ClaimsService?.SelectedClaim?.IsTaskPlus ?? false))
            {
                return false;
            }

            // Any claim already submitted or accepted cannot be submitted again, whether or not it
            // is TaskPlus.
            if (IsSubmittedOrAccepted)
            {
                return false;
            }

            // Error marks are recomputed on each read, so a binding refresh of CanSubmit keeps the
            // row icons in step with the current completeness and media state.
            ClearErrorItems();
            UpdateCanSubmitReportErrors();

            return Connected;
        }
    }

    public override async Task Initialize()
    {
        Log("Start.");
        try
        {
            // The overlay shown here is hidden in the finally block, even when initialization
            // fails.
            await DialogService.ShowLoadingAsync();
            await InspectionService.Initialize();
            // Preloads form rows only when the inspection service was last initialized for this
            // claim, so rows left from another claim are not shown.
            if (InspectionService.LastInitializedClaimId == ClaimsService.SelectedClaim.Id)
            {
                await FormItems.ReplaceWithAsync(GetLatestFormItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            }

            // Syncs only when online and no report submission for this claim is running, so
            // in-flight submission data is not overwritten by a sync.
            if (AppService.Connected)
            {
                if (!ClaimsService.IsClaimReportSubmissionInProgress(ClaimsService.SelectedClaim.Id))
                {
                    _Log.LogInformation($"{nameof(Initialize)}: Synchronizing claim inspection data for Claim ID = {ClaimsService.SelectedClaim.Id}");
                    await SynchronizationService.SynchronizeClaimInspection(ClaimsService.SelectedClaim.Id);
                }
                else
                {
                    _Log.LogInformation($"{nameof(Initialize)}: Skipping synchronization — report submission is in progress for Claim ID = {ClaimsService.SelectedClaim.Id}");
                }
            }
            
            // A claim without an Id initializes media under Guid.Empty.
            await MediaService.Initialize(ClaimsService.SelectedClaim.Id ?? Guid.Empty, false);
            // Runs after the sync so that rows reflect any forms or statuses the sync brought in.
            await UpdateForms();
            StaticItems.Add(new FieldReportMenuItemViewModel(_MenuItemFactory.GalleryMenuItem, "uncatalogued"));
            #region For FTE Only

            // Only FTE users on claims that are not TaskPlus get the partial submission switch and
            // the per-report toggles.
            if (UserService.User?.RoleCode == UserTypes.FTE && !ClaimsService.SelectedClaim.IsTaskPlus)
            {
                Log($"FTE User - ClaimId: {ClaimsService?.SelectedClaim?.Id}");

                StaticItems.Add(new PartialSubmissionItemViewModel(OnPartialSubmissionReportToggledAction));
                PartialReportItems.ReplaceWithAsync(GetPartialReportItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            }

            #endregion

            // The rebuild comes after StaticItems is filled; rows added later stay out of Items
            // until the next rebuild.
            RebuildItems();

            Log("Done");

            await UpdateForms();

            try
            {
                // FormItems[0] throws when the claim has no forms; the inner catch logs it, and
                // the toolbar and error marks are still updated.
                await InspectionService.SelectForm(FormItems[0].Form);
            }
            catch (Exception e)
            {
                Log($"Failed during initialization -" +
                    $" ClaimId: {ClaimsService?.SelectedClaim?.Id}," +
                    $" Online: {AppService.Connected}, " +
                    $"Message: {e.Message}");
            }

            UpdateCanSubmitReportErrors();

            UpdateToolbarAction?.Invoke();

            await base.Initialize();
        }
        catch (Exception e)
        {
            // Any failure above is logged, sent, and recorded as an exception, and the page stays
            // open with whatever rows were built.
            Log($"Failed during initialization -" 
                +$" ClaimId: {ClaimsService?.SelectedClaim?.Id}," 
                +$" Online: {AppService.Connected}, " 
                +$"Message: {e.Message}");
            SendException(e);

            AppInsightsService.RecordException(e);
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }
    }

    /// <summary>
    /// Runs on every appearance. It refreshes form completeness, rebuilds the row list, updates the
    /// toolbar and recomputes the error marks. The overlay is shown only once _isInitialized is
    /// set.
    /// </summary>
    public override async void ViewAppearing()
    {
        try
        {
            if (_isInitialized)
            {
                await DialogService.ShowLoadingAsync();
            }

            base.ViewAppearing();

            InspectionService.GetFormsAndCompleteness();

            await UpdateForms();

            RebuildItems();

            // The second UpdateForms follows the rebuild, so form rows are refreshed against the
            // latest completeness after Items is reassigned.
            await UpdateForms();

            UpdateToolbarAction?.Invoke();

            UpdateCanSubmitReportErrors();
        }
        finally
        {
            if (_isInitialized)
            {
                await DialogService.HideLoadingAsync();
            }
        }
    }

    public override Task ViewAppearedAsync()
    {
        // From here on, ViewAppearing shows and hides the loading overlay around its refresh.
        _isInitialized = true;

        return base.ViewAppearedAsync();
    }

    /// <summary>
    /// Runs the full submission. It first sets the error marks, then stops on any marked row, then
    /// on missing claim fields, then on uncaptioned media. Only after all of that does it ask for
    /// confirmation and submit.
    /// </summary>
    protected override async Task OnSubmitAsync()
    {
        var formItems = Items.OfType<FormItemViewModel>().ToList();
        foreach (var formItem in formItems)
        {
            // Any form whose status is not Complete is marked, regardless of first-submit state,
            // unlike UpdateCanSubmitReportErrors.
            formItem.IsErrorImageVisible = formItem.Status != ClaimInputCompletenessStatus.Complete;
        }

        // The photo sheet row is found by its text matching the PhotoSheet resource, and it is
        // marked when the claim has no media asset at all.
        var photoItemSheet = Items.OfType<FieldReportMenuItemViewModel>().FirstOrDefault(a => a.Text == AppResources.PhotoSheet);
        if (photoItemSheet != null)
        {
            photoItemSheet.IsErrorImageVisible = !MediaService.IsAnyMediaAsset;
        }

        // ShowSubmitReportErrors reads the marks just set. In full mode, any marked form or menu
        // row stops the submission here.
        var showReportErrors = ShowSubmitReportErrors();

        // When the key element is missing
        // If the placeholder is included in the list, the error item should be replaced
        if (showReportErrors)
        {
            // A fresh collection is assigned, so the rebuild below picks up the new error row.
            ErrorItems = new ObservableCollection<ReportErrorItemViewModel>(GetReportErrorItems());
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(Items));

            // Update the list of items with the new error items
            RebuildItems();
            
            return;
        }

        ClearErrorItems();

        // Collects the titles of missing claim fields; any entry stops the submission with a
        // single alert listing them.
        var incompleteClaimItems = new List<string>();
        if (!ClaimsService.SelectedClaim.FirstContactDate.HasValue)
        {
            incompleteClaimItems.Add(AppResources.FirstContactTitle);
        }
        
        if (!ClaimsService.SelectedClaim.InspectionDate.HasValue)
        {
            incompleteClaimItems.Add(AppResources.InspectionDateTitle);
        }

        // The estimate check is skipped only when the claim is both GL and TaskPlus. For example,
        // a GL claim that is not TaskPlus, or a TaskPlus claim on another line, is still checked.
        if (!ClaimsService.SelectedClaim.LineOfBusinessCode.Equals(LineOfBusinessCode.GL) || !ClaimsService.SelectedClaim.IsTaskPlus)
        {
            // The estimate counts as missing when it is visible and either the amount or its
            // last-updated date is absent.
            if (ClaimsService.SelectedClaim.IsGrossInitialEstimateVisible && 
                (!ClaimsService.SelectedClaim.GrossInitialEstimate.HasValue || !ClaimsService.SelectedClaim.LastGIEUpdatedDate.HasValue))
            {
                incompleteClaimItems.Add(AppResources.GrossInitialEstimateTitle);
            }
        }

        if (incompleteClaimItems.Any())
        {
            // The missing titles are comma-joined into one message, and pressing OK navigates back
            // one page.
            await DialogService.AlertAsync(
                string.Format(AppResources.DialogIncompleteItems, incompleteClaimItems.AsCommaString()),
                AppResources.SubmitReport, AppResources.Ok, NavigateBackToClaims);

            return;
        }

        // When any media asset lacks a caption, the submission stops. The positive button opens
        // the gallery at a category holding an uncaptioned asset; the negative button just closes
        // the dialog.
        if (!MediaService.AllMediaAssetsHaveCaptions)
        {
            await MainThread.InvokeOnMainThreadAsync(() => DialogService.ConfirmAsync(AppResources.FieldReportDialogMissingCaptionBody,
                AppResources.FieldReportDialogMissingCaptionTitle,
                AppResources.FieldReportDialogMissingCaptionPositiveButton,
                () => { RevisitCaptions().ConfigureAwait(false); },
                AppResources.FieldReportDialogMissingCaptionNegativeButton, null));
            return;
        }

        var response = await PromptClaimSubmissionWarningsAsync();
        // A null or false answer leaves the report unsubmitted.
        if (response ?? false)
        {
            await SubmitDocumentAsync();
        }
    }

    private void NavigateBackToClaims()
    {
        // Navigation runs as a separate task, so the dialog callback returns without waiting for
        // it.
        Task.Run(async () => { await NavigationService.GoBackAsync(1); });
    }

    /// <summary>
    /// Runs the partial submission. It mirrors form marks onto the toggled partial rows, then
    /// applies these gates in order: no report selected, marked rows, first contact date,
    /// inspection date and estimate. It hands off to OnPartialSubmitAsync only when every gate
    /// passes or is accepted.
    /// </summary>
    private async Task OnSubmitPartialReportSelected()
    {
        var formItems = Items.OfType<FormItemViewModel>().ToList();
        foreach (var formItem in formItems)
        {
            var partialReport = PartialReportItems.FirstOrDefault(a => a.ReportDescription == formItem.Form.Description);
            if (partialReport != null)
            {
                // Untoggled partial rows always lose their mark here. Toggled ones take the mark
                // of the form with the same description.
                partialReport.IsErrorImageVisible = partialReport.IsPartialReportToggled && formItem.IsErrorImageVisible;
            }
        }

        var photoItemSheet = Items.OfType<FieldReportMenuItemViewModel>().FirstOrDefault(a => a.Text == AppResources.PhotoSheet);
        var photoPartialReportSheet = PartialReportItems.FirstOrDefault(a => a.ReportDescription == AppResources.PhotoSheet);
        if (photoItemSheet != null && photoPartialReportSheet != null)
        {
            // The photo partial row is marked only if it is toggled and the claim has no media,
            // and only when both photo rows exist.
            photoPartialReportSheet.IsErrorImageVisible = photoPartialReportSheet.IsPartialReportToggled && !MediaService.IsAnyMediaAsset;
        }

        ClearErrorItems();

        // When the key element is missing
        if (!HasPartialReportToggled)
        {
            // With no report selected, a single partial submission error row is shown and nothing
            // is sent.
            await ErrorItems.ReplaceWithAsync(GetPartialReportErrorItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(Items));
            RebuildItems();

            return;
        }

        // In partial mode this checks only toggled partial rows, so a marked form that was not
        // selected does not block the submission.
        if (ShowSubmitReportErrors())
        {
            await ErrorItems.ReplaceWithAsync(GetReportErrorItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(Items));
            RebuildItems();

            return;
        }

        // Hard stop when the case doesn't have a first contact date
        if (!ClaimsService.SelectedClaim.FirstContactDate.HasValue)
        {
            // The alert's OK button navigates back to the previous page.
            Log("Partial Submit - Hard Stop - First Contact Date Null "
                + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                + "- LineOfBusiness: " + ClaimsService?.SelectedClaim?.LineOfBusiness);
            await DialogService.AlertAsync(
                AppResources.FirstContactMessage,
                AppResources.SubmitReport, AppResources.Ok, NavigateBackToClaims);
            return;
        }

        // Soft stop when inspection date is missing with a warning
        if (!ClaimsService.SelectedClaim.InspectionDate.HasValue)
        {
            // Inspection date counted in the liability or GL line of business
            if ((ClaimsService.SelectedClaim.LineOfBusinessCode == LineOfBusinessCode.GL
                && PartialReportItems.Count(a => a.IsPartialReportToggled) == 1
                && PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.ReportDescription == AppResources.LiabilityReport) is not null)
                || (ClaimsService.SelectedClaim.LineOfBusinessCode == LineOfBusinessCode.PR
                && PartialReportItems.Count(a => a.IsPartialReportToggled) == 1
                && PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.ReportDescription == AppResources.PropertyReport) is not null))
            {
                // Reached only when exactly one partial report is toggled and it is the Liability
                // report on a GL claim or the Property report on a PR claim. For example, a GL
                // claim with Liability and Scope toggled has a count of 2 and falls to the hard
                // stop below.
                Log("Partial Submit - Soft Stop - Inspection Date Null "
                    + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                    + "- LineOfBusiness: " + ClaimsService?.SelectedClaim?.LineOfBusiness);
                // Accepting this message returns true without the generic confirmation, and the
                // flow goes on to the estimate check. Declining returns false and ends the
                // submission.
                var response =
                        await PromptClaimPartialSubmissionWarningsAsync(AppResources
                            .InspectionDateConfirmationMessage);
                if (!(response ?? false))
                {
                    return;
                }
            }
            else
            {
                Log("Partial Submit - Hard Stop - Inspection Date Null "
                    + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                    + "- LineOfBusiness: " + ClaimsService?.SelectedClaim?.LineOfBusiness);
                await DialogService.AlertAsync(
                    AppResources.InspectionDateMessage,
                    AppResources.SubmitReport, AppResources.Ok, NavigateBackToClaims);

                return;
            }
        }

        // A missing estimate is a hard stop only when the Scope report is toggled. Otherwise the
        // user can accept a warning and continue.
        if (ClaimsService.SelectedClaim.IsGrossInitialEstimateVisible &&
            (!ClaimsService.SelectedClaim.GrossInitialEstimate.HasValue || !ClaimsService.SelectedClaim.LastGIEUpdatedDate.HasValue))
        {
            if (PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.ReportDescription == AppResources.ScopeReport) is not null)
            {
                Log("Partial Submit - Hard Stop - GIE Null "
                    + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                    + "- LineOfBusiness: " + ClaimsService?.SelectedClaim?.LineOfBusiness
                    + "- Partial Report: " + AppResources.ScopeReport);

                await DialogService.AlertAsync(
                    AppResources.GIEMessage,
                    AppResources.SubmitReport, AppResources.Ok, NavigateBackToClaims);
                return;
            }

            Log("Partial Submit - Soft Stop - GIE Null "
                + $"- ClaimId: {ClaimsService?.SelectedClaim?.Id} "
                + "- LineOfBusiness: " + ClaimsService?.SelectedClaim?.LineOfBusiness);
            var response =
                await PromptClaimPartialSubmissionWarningsAsync(AppResources
                    .GrossInitialEstimateMissingConfirmationMessage);
            // After accepting this warning, OnPartialSubmitAsync still shows its own generic
            // confirmation before anything is sent.
            if (response ?? false)
            {
                await OnPartialSubmitAsync();
            }
            return;
        }

        await OnPartialSubmitAsync();
    }

    /// <summary>
    /// The caption check applies only when the photo sheet is among the toggled reports. Then the
    /// generic partial confirmation is shown, and submission follows only on acceptance.
    /// </summary>
    private async Task OnPartialSubmitAsync()
    {
        using var _ = _Log.LogInOut();

        var photoSheet = PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.ReportDescription == AppResources.PhotoSheet);
        if (photoSheet != null)
        {
            if (!MediaService.AllMediaAssetsHaveCaptions)
            {
                await MainThread.InvokeOnMainThreadAsync(() => DialogService.ConfirmAsync(AppResources.FieldReportDialogMissingCaptionBody,
                    AppResources.FieldReportDialogMissingCaptionTitle,
                    AppResources.FieldReportDialogMissingCaptionPositiveButton,
                    () => { RevisitCaptions().ConfigureAwait(false); },
                    AppResources.FieldReportDialogMissingCaptionNegativeButton, null));
                return;
            }
        }
        
        var response = await PromptClaimPartialSubmissionWarningsAsync();
        if (response ?? false)
        {
            await SubmitPartialDocumentAsync();
        }
    }

    /// <summary>
    /// Inverts the mode flag rather than forcing it off, then resets the switch row to untoggled
    /// and enabled and removes the error rows.
    /// </summary>
    private Task OnCancelPartialReportSelected()
    {
        IsPartialSubmissionToggled = !IsPartialSubmissionToggled;

        var partialReportItemSubmission = GetPartialSubmissionItem();
        partialReportItemSubmission.IsPartialSubmissionToggled = false;
        partialReportItemSubmission.IsPartialSubmissionEnabled = true;
        ClearErrorItems();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns null when Initialize never added the switch row, that is, for users who are not FTE
    /// or for TaskPlus claims.
    /// </summary>
    private PartialSubmissionItemViewModel GetPartialSubmissionItem()
    {
        return StaticItems.OfType<PartialSubmissionItemViewModel>().FirstOrDefault();
    }

    private IEnumerable<ReportErrorItemViewModel> GetPartialReportErrorItems()
    {
        return new List<ReportErrorItemViewModel>
        {
            new ReportErrorItemViewModel(AppResources.PartialSubmissionReportErrorMessage)
        };
    }

    private IEnumerable<ReportErrorItemViewModel> GetReportErrorItems()
    {
        return new List<ReportErrorItemViewModel>
        {
            new ReportErrorItemViewModel(AppResources.SubmissionReportErrorMessage)
        };
    }

    private IEnumerable<FormItemViewModel> GetLatestFormItems()
    {
        // The Select is lazy, so each enumeration creates new row view models carrying the form
        // and its current completeness status.
        return InspectionService.FormsAndCompleteness.Select(x => new FormItemViewModel(_logProvider, InspectionService, NavigationService)
        {
            Form = x.Form,
            Status = x.Status,
        });
    }

    /// <summary>
    /// Clears in place and raises a change for Items. Items holds a copied list, so the cleared
    /// rows leave it only at the next RebuildItems.
    /// </summary>
    private void ClearErrorItems()
    {
        ErrorItems.Clear();
        OnPropertyChangedUpdateSubmitStatus(nameof(Items));
    }

    private IEnumerable<PartialReportItemViewModel> GetPartialReportItems()
    {
        // Produces one toggle per form description, plus one whose description is the gallery menu
        // text.
        var partialReportItems = InspectionService.FormsAndCompleteness.Select(a => a.Form.Description).ToList();
        partialReportItems.Add(_MenuItemFactory.GalleryMenuItem.Text);
        return partialReportItems.Select(a => new PartialReportItemViewModel(a, OnPartialReportToggledAction));
    }

    /// <summary>
    /// Handles the switch row. When no partial row is untoggled, which includes an empty list, the
    /// switch is disabled and the marks are not recomputed. Otherwise, turning the mode on from off
    /// first untoggles every partial row.
    /// </summary>
    private void OnPartialSubmissionReportToggledAction(bool toggled)
    {
        ClearErrorItems();

        var partialReportItemSubmission = GetPartialSubmissionItem();
        if (PartialReportItems.FirstOrDefault(a => !a.IsPartialReportToggled) == null)
        {
            partialReportItemSubmission.IsPartialSubmissionEnabled = false;
            return;
        }
        else
        {
            if (toggled && !IsPartialSubmissionToggled)
            {
                // disable others
                foreach (var partialReportItemView in PartialReportItems)
                {
                    partialReportItemView.IsPartialReportToggled = false;
                }
            }

            partialReportItemSubmission.IsPartialSubmissionEnabled = true;
            IsPartialSubmissionToggled = toggled;
        }

        UpdateCanSubmitReportErrors();
    }

    private void OnPartialReportToggledAction()
    {
        var partialReportItemSubmission = GetPartialSubmissionItem();
        // The switch row reads as toggled while at least one partial row is untoggled. For
        // example, with three rows all toggled it becomes false.
        partialReportItemSubmission.IsPartialSubmissionToggled = PartialReportItems.FirstOrDefault(a => !a.IsPartialReportToggled) != null;
    }

    /// <summary>
    /// Sets the error icon on the photo sheet row, on each form row and, in partial mode, on the
    /// matching partial rows. Marks for incomplete items are suppressed on a first submit, but
    /// InProgress forms are always marked.
    /// </summary>
    private void UpdateCanSubmitReportErrors()
    {
        var photoSheet = Items.OfType<FieldReportMenuItemViewModel>().FirstOrDefault(a => a.Text == AppResources.PhotoSheet);
        if (photoSheet != null)
        {
            photoSheet.IsErrorImageVisible = !ClaimsService.IsFirstSubmit && !MediaService.IsAnyMediaAsset;
        }

        // The photo partial row is matched by the photo sheet row's text, so it is looked up by
        // the same resource string.
        var photoPartialReportSheet = PartialReportItems.FirstOrDefault(a => a.ReportDescription == photoSheet?.Text);
        if (photoPartialReportSheet != null)
        {
            photoPartialReportSheet.IsErrorImageVisible = !ClaimsService.IsFirstSubmit && !MediaService.IsAnyMediaAsset;
        }

        // Set all error values
        var formItems = Items.OfType<FormItemViewModel>().ToList();
        foreach (var formItem in formItems)
        {
            // A form that is InProgress is always marked. Any other status is marked only when
            // this is not a first submit and the status is not Complete. For example, on a first
            // submit an InProgress form is marked but an untouched one is not.
            if (formItem.Status == ClaimInputCompletenessStatus.InProgress)
            {
                formItem.IsErrorImageVisible = true;
            }
            else
            {
                formItem.IsErrorImageVisible = !ClaimsService.IsFirstSubmit && formItem.Status != ClaimInputCompletenessStatus.Complete;
            }

            var partialReport = PartialReportItems.FirstOrDefault(a => a.ReportDescription == formItem.Form.Description);
            // Partial rows mirror form marks only in partial mode; outside it their marks are left
            // as they were.
            if (partialReport != null && IsPartialSubmissionToggled)
            {
                if (formItem.Status == ClaimInputCompletenessStatus.InProgress)
                {
                    partialReport.IsErrorImageVisible = true;
                    formItem.IsErrorImageVisible = true;
                }
                else
                {
                    partialReport.IsErrorImageVisible = !ClaimsService.IsFirstSubmit && formItem.IsErrorImageVisible;
                }
            }
        }
    }

    /// <summary>
    /// For a partial submission: true when a toggled partial report has an error.
    /// For a full submission: true when any form or menu item has an error.
    /// </summary>
    private bool ShowSubmitReportErrors()
    {
        if (!IsPartialSubmissionToggled)
        {
            // Only reads existing marks, so callers set them first, as OnSubmitAsync and
            // OnSubmitPartialReportSelected do.
            return Items.OfType<FormItemViewModel>().FirstOrDefault(a => a.IsErrorImageVisible) != null ||
                   Items.OfType<FieldReportMenuItemViewModel>().FirstOrDefault(a => a.IsErrorImageVisible) != null;
        }

        return PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.IsErrorImageVisible) != null;
    }

    private async Task UpdateForms()
    {
        Guid? formId = null;
        // Looks for the first form whose row is missing or whose status differs from the service.
        // A form with no row yields a null row, so formId is set only for a changed status on an
        // existing row.
        var formItemViewModel = InspectionService.FormsAndCompleteness.Select(item => new
        {
            item,
            correspondingForm = FormItems.FirstOrDefault(s => s.Form.Id == item.Form.Id)
        }).Where(a => a.correspondingForm == null || a.correspondingForm.Status != a.item.Status).Select(a => a.correspondingForm).FirstOrDefault();
        if (formItemViewModel != null)
        {
            formId = formItemViewModel.Form.Id;
        }

        // Adds rows when nothing differs and the list is empty, and replaces them with the latest
        // forms in every other case.
        if (!formId.HasValue && FormItems.Count == 0)
        {
            await FormItems.AddRangeAsync(GetLatestFormItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(Items));
        }
        else
        {
            await FormItems.ReplaceWithAsync(GetLatestFormItems(), OnPropertyChangedUpdateSubmitStatusAsync);
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(Items));
        }
    }

    private async Task RevisitCaptions()
    {
        AppInsightsService.TrackEvent(
            "PHOTOS",
            "PHOTO_GALLERY_OPEN_CLAIM",
            "When the user navigates into the photo folder for a specific claim"); 
        // Picks the first category with any asset whose description is not valid. With no such
        // category, the key is the default for its type.
        var claimGalleryId = MediaService.ClaimCategoryMediaAssetMap
            .FirstOrDefault(x => x.Value.Any(y => !y.HasValidDescription())).Key;
        await NavigationService.GoToAsync("ClaimGalleryPage", true,
            new Dictionary<string, object> { { "Guid", claimGalleryId } });
    }

    /// <summary>
    /// Submits the toggled reports. It stops with an alert when offline, syncs media only if the
    /// photo sheet is toggled, then creates the partial document. On success it updates the claim,
    /// clears the submitted inputs and starts the background wait.
    /// </summary>
    private async Task SubmitPartialDocumentAsync()
    {
        _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Start.");
        try
        {
            if (!AppService.Connected)
            {
                await DialogService.AlertAsync(
                    AppResources.ReportSubmitErrorMessage,
                    AppResources.SubmitReport, AppResources.Ok);
                return;
            }

            await DialogService.ShowLoadingAsync();
            // Read before the claim update, which may set the first report date. This decides how
            // many pages GoBackAndRemoveRejectionPage pops.
            var firstSubmit = ClaimsService.SelectedClaim.FirstReportDate == null;

            ServiceResult serviceResult;
            try
            {
                var photoItemSheet = PartialReportItems.FirstOrDefault(a => a.IsPartialReportToggled && a.ReportDescription.Contains(AppResources.PhotoSheet));
                if (photoItemSheet == null)
                {
                    // Without the photo sheet, media sync is skipped and treated as successful, so
                    // the document step still runs.
                    serviceResult = new ServiceResult{Status = ServiceResultStatus.Success};
                }
                else
                {
                    _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Submitting photo sheet.");
                    await MediaService.PrepareMediaAssetsToForceSync();
                    serviceResult = await MediaService.SyncWithRemote();
                    _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Submitting photo sheet done. Status = {serviceResult.Status}, Message = {serviceResult.Message}");
                }

                if (serviceResult.Status == ServiceResultStatus.Success)
                {
                    _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Submitting document.");
                    // Maps every partial row's report builder name to whether it is toggled.
                    // Duplicate builder names make ToDictionary throw, which the catch below turns
                    // into an error result.
                    var formsAndReports = PartialReportItems
                        .Select(a => new { Key = a.ReportBuilderName, Value = a.IsPartialReportToggled }).ToDictionary(k => k.Key, v => v.Value);
                    serviceResult = await DocumentationService.CreatePartialDocument(formsAndReports);
                    _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Submitting document done. Status = {serviceResult.Status}, Message = {serviceResult.Message}");
                }

                Log($"Sync to remote done with result: {serviceResult?.Status}, Message: {serviceResult?.Message}");
            }
            catch (Exception e)
            {
                Log($"Failed to submit partial document - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {e.Message}");
                SendException(e);
                serviceResult = new ServiceResult{Status = ServiceResultStatus.Error};
            }

            Action<bool> submitMadeAction;
            string submitMadeMessage;

            if (serviceResult?.Status == ServiceResultStatus.Success)
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    try
                    {
                        // This lazy sequence of toggled descriptions is evaluated by the clearing
                        // call below, not here.
                        var partialReports = PartialReportItems
                            .Where(a => a.IsPartialReportToggled).Select(b => b.ReportDescription);
                        _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Updating claim.");
                        await ClaimsService.UpdateSelectedClaim(ClaimChangedValues.FirstReportDate);

                        _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Clearing inspection data.");
                        await InspectionService.ClearPartialClaimInputResultsFromClaim(partialReports, true);
                        _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Clearing inspection data Done.");
                        // The runner receives this token. A failure earlier in the block cancels
                        // the source instead, and the user still gets the thank-you message.
                        _backgroundTaskRunner.Run(StartWaitingForSubmissionLogAsync, null, cancellationTokenSource.Token);
                    }
                    catch (Exception ex)
                    {
                        cancellationTokenSource.Cancel();
                        _Log.LogError(ex, $"{nameof(SubmitPartialDocumentAsync)}: Error while cleaning data after submitting partial report.");
                    }

                    submitMadeMessage = AppResources.ReportSubmitThankYouMessage;
                    submitMadeAction = GoBackAndRemoveRejectionPage;
                }
            }
            else
            {
                submitMadeMessage = AppResources.ReportSubmitErrorMessage;
                submitMadeAction = null;
            }

            await DialogService?.HideLoadingAsync();

            // On success the OK button navigates back; on failure the callback does nothing,
            // because submitMadeAction is null.
            await DialogService.AlertAsync(
                submitMadeMessage,
                AppResources.SubmitReport, AppResources.Ok, () => { submitMadeAction?.Invoke(firstSubmit); });

            AppInsightsService.TrackEvent(
                "FIELD_REPORT",
                "FIELD_REPORT_SUBMIT",
                "When a user submits field report");
            _logProvider.LogInformation($"{nameof(SubmitPartialDocumentAsync)}: Done.  Status = {serviceResult.Status}, Message = {serviceResult.Message}");
        }
        finally
        {
            await DialogService?.HideLoadingAsync();
        }
    }

    /// <summary>
    /// Submits the full report. It always syncs media first and creates the document only if that
    /// succeeds. On success it sets the claim to FieldReportComplete, updates it, clears all
    /// inspection input, and sets IsSubmittedOrAccepted, which makes CanSubmit false.
    /// </summary>
    private async Task SubmitDocumentAsync()
    {
        _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Start.");
        try
        {
            if (!AppService.Connected)
            {
                await DialogService.AlertAsync(
                    AppResources.ReportSubmitErrorMessage,
                    AppResources.SubmitReport, AppResources.Ok);
                return;
            }

            var firstSubmit = ClaimsService.SelectedClaim.FirstReportDate == null;
            ServiceResult serviceResult;

            try
            {
                _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Submitting photo sheet.");
                await MediaService.PrepareMediaAssetsToForceSync();
                serviceResult = await MediaService.SyncWithRemote();
                _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Submitting photo sheet done. Status = {serviceResult.Status}, Message = {serviceResult.Message}");

                if (serviceResult.Status == ServiceResultStatus.Success)
                {
                    _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Submitting document.");
                    serviceResult = await DocumentationService.CreateDocument();
                    _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Submitting document done. Status = {serviceResult.Status}, Message = {serviceResult.Message}");
                }

                Log($"Sync to remote done with result: {serviceResult?.Status}, Message: {serviceResult?.Message}");
            }
            catch (Exception e)
            {
                Log($"Failed to submit document - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {e.Message}");
                SendException(e);
                serviceResult = new ServiceResult{Status = ServiceResultStatus.Error};
            }

            Action<bool> submitMadeAction;
            string submitMadeMessage;

            if (serviceResult.Status == ServiceResultStatus.Success)
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    try
                    {
                        // The status is set before UpdateSelectedClaim, so the update is sent with
                        // FieldReportComplete.
                        ClaimsService.SetSelectedClaimStatus(ClaimStatusId.FieldReportComplete);
                        _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Updating claim.");
                        await ClaimsService.UpdateSelectedClaim(ClaimChangedValues.FirstReportDate);

                        _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Clearing inspection data.");
                        await InspectionService.ClearClaimInputResultsFromClaim(true);
                        _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Clearing inspection data done.");
                        _backgroundTaskRunner.Run(StartWaitingForSubmissionLogAsync, null, cancellationTokenSource.Token);
                    }
                    catch (Exception ex)
                    {
                        cancellationTokenSource.Cancel();
                        _Log.LogError(ex, $"{nameof(SubmitDocumentAsync)}: Error while cleaning data after submitting full report.");
                    }

                    // Set even when the cleanup above failed, because document creation already
                    // succeeded.
                    IsSubmittedOrAccepted = true;
                    submitMadeMessage = AppResources.ReportSubmitThankYouMessage;
                    submitMadeAction = GoBackAndRemoveRejectionPage;
                }
            }
            else
            {
                submitMadeMessage = AppResources.ReportSubmitErrorMessage;
                submitMadeAction = null;
            }

            await DialogService.HideLoadingAsync();

            await DialogService.AlertAsync(
                submitMadeMessage,
                AppResources.SubmitReport, AppResources.Ok, () => { submitMadeAction?.Invoke(firstSubmit); });

            AppInsightsService.TrackEvent(
                "FIELD_REPORT",
                "FIELD_REPORT_SUBMIT",
                "When a user submits field report");
            _logProvider.LogInformation($"{nameof(SubmitDocumentAsync)}: Done.  Status = {serviceResult.Status}, Message = {serviceResult.Message}");
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }
    }

    private async void GoBackAndRemoveRejectionPage(bool firstSubmit)
    {
        // Pops one page on a first submit and two otherwise. For example, a resubmission with a
        // first report date already set goes back 2.
        var numberOfViewsToGoBack = firstSubmit ? 1 : 2;
        await NavigationService.GoBackAsync(numberOfViewsToGoBack);
    }

    /// <summary>
    /// Blocks the awaiting thread on a ManualResetEvent until the dialog's Accepted or Canceled
    /// callback sets it. When a message is given, its answer is returned directly, so the generic
    /// confirmation appears only when the message is null or empty.
    /// </summary>
    private async Task<bool?> PromptClaimPartialSubmissionWarningsAsync(string message = null)
    {
        var manualLock = new ManualResetEvent(false);
        bool? isWarningAccepted = null;

        void Accepted()
        {
            isWarningAccepted = true;
            manualLock.Set();
        }

        void Canceled()
        {
            isWarningAccepted = false;
            manualLock.Set();
        }

        if (!string.IsNullOrEmpty(message))
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
                DialogService.ConfirmAsync(message, null, AppResources.Yes, Accepted, AppResources.No, Canceled));
            manualLock.WaitOne();
            // Reset so the same event can gate the second dialog if one is shown.
            manualLock.Reset();
        }

        if (isWarningAccepted.HasValue)
        {
            return isWarningAccepted;
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
            DialogService.ConfirmAsync(AppResources.SubmitReportPopupMessage, null, AppResources.Confirm, Accepted, AppResources.Cancel, Canceled));
        manualLock.WaitOne();
        manualLock.Reset();

        return isWarningAccepted;
    }

    /// <summary>
    /// Rejected claims get an action sheet first. ConfirmAndSubmit returns true, KeepEditing
    /// returns false, and ViewRejectionDetails returns false and opens the rejection details page.
    /// Other claims get the standard submit confirmation.
    /// </summary>
    private async Task<bool?> PromptClaimSubmissionWarningsAsync()
    {
        var manualLock = new ManualResetEvent(false);
        bool? isWarningAccepted = null;

        void Accepted()
        {
            isWarningAccepted = true;
            manualLock.Set();
        }

        void Canceled()
        {
            isWarningAccepted = false;
            manualLock.Set();
        }

        void Callback(string buttonName)
        {
            if (buttonName == AppResources.ConfirmAndSubmit)
            {
                Accepted();
            }
            else
            {
                Canceled();
                if (buttonName == AppResources.ViewRejectionDetails)
                {
                    MauiThreadDispatcher.DispatchAsync(async () =>
                    {
                        await NavigationService.GoToAsync("RejectionDetailsPage", true);
                    });
                }
            }
        }

        if (ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected)
        {
            var buttons = new string[] { AppResources.KeepEditing, AppResources.ViewRejectionDetails, AppResources.ConfirmAndSubmit };
            await MauiThreadDispatcher.DispatchAsync(() =>
                DialogService.ShowActionSheet(AppResources.ResubmitReportConfirmation, null,
                    null, null, Callback, buttons));
            manualLock.WaitOne();
            manualLock.Reset();
        }

        if (isWarningAccepted.HasValue)
        {
            return isWarningAccepted;
        }

        // DispatchAsync yields the dialog task, which is awaited before blocking on the event that
        // the button callbacks set.
        var confirmDialogTask = await MauiThreadDispatcher.DispatchAsync(()=>
            DialogService.ConfirmAsync(AppResources.FieldReportSubmitConfirmation, null,AppResources.Confirm, Accepted, AppResources.Cancel, Canceled));
        await confirmDialogTask;
        manualLock.WaitOne();
        manualLock.Reset();

        return isWarningAccepted;
    }

    private async Task StartWaitingForSubmissionLogAsync(CancellationToken cancellationToken)
    {
        // Without a claim Id there is nothing to wait for, and the method returns immediately.
        if (!ClaimsService.SelectedClaim.Id.HasValue) return;
        var claimId = ClaimsService.SelectedClaim.Id.Value;
        // The callback it passes resyncs the claim's inspection data only when the app is online,
        // with a 60 second timeout and 5000 ms polling interval.
        await _activityLogService.WaitForLogEntryAsync(
                claimId,
                async () =>
                {
                    if (AppService.Connected)
                    {
                        _Log.LogInformation($"{nameof(StartWaitingForSubmissionLogAsync)}: Synchronizing claim inspection data for Claim ID = {claimId}");
                        await SynchronizationService.SynchronizeClaimInspection(claimId);
                    }
                },
                timeoutSeconds: 60,
                pollIntervalMs: 5000,
                cancellationToken: cancellationToken);
    }
}
