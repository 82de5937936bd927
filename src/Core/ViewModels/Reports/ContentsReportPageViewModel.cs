/*
 * Drives the contents report page for the selected claim. Initialize adds two fixed rows: one
 * opens the content inventory sheet page, and one is a toggle whose callback mirrors its state
 * into IsContentInventorySheetToggled. ViewAppearedAsync refreshes the count of ReadyToSubmit
 * sheet items for the claim, and CanSubmit needs both that count and the toggle. Submitting warns
 * first when an InProgress item exists. It then submits online through the sheet service, or
 * through its offline call when disconnected. On success it zeroes the count, switches the toggle
 * off and goes back once the alert is dismissed.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;
using System.Collections.ObjectModel;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public class ContentsReportPageViewModel : BaseClaimDetailsPageViewModel
    {
        private readonly IRepository<ContentInventorySheetItem> _cisRepository;
        private readonly IContentInventorySheetService _contentInventorySheetService;

        /// <summary>
        /// This is the cached count from ViewAppearedAsync, reset to 0 after a successful submit.
        /// It gates CanSubmit and the max-items check.
        /// </summary>
        private int _readyToSubmitCsiItemsCount;

        /// <summary>
        /// Only StaticItems is watched for changes. ErrorItems is announced through
        /// ClearErrorItems.
        /// </summary>
        private ObservableCollection<IContentsReportItem> StaticItems { get; } = [];
        private ObservableCollection<ReportErrorItemViewModel> ErrorItems { get; } = [];
        private bool _isContentInventorySheetToggled;
        private bool _isPackOutDetailToggled;

        public ContentsReportPageViewModel(
           IRepository<ContentInventorySheetItem> cisRepository,
           IContentInventorySheetService contentInventorySheetService)
        {
            // The handler is subscribed before Initialize adds rows, so each Add raises an Items
            // change notification.
            StaticItems.CollectionChanged += ItemsOnCollectionChanged;

            _cisRepository = cisRepository;
            _contentInventorySheetService = contentInventorySheetService;
        }

        public override string PageName => AppResources.ContentsReportPageTitle;

        /// <summary>
        /// Each read builds a new array, with the fixed rows first and the error rows after. Views
        /// see changes only when they re-read Items after its notification.
        /// </summary>
        public ICollection<IContentsReportItem> Items => [.. StaticItems.Concat(ErrorItems)];

        public override ObservableCollection<MenuItem> MenuOptions => [];

        public override ObservableCollection<MenuItem> ClaimHeaderOptions =>
            [_MenuItemFactory.CallInsuredMenuItem];

        public bool IsContentInventorySheetToggled
        {
            get => _isContentInventorySheetToggled; set => SetProperty(ref _isContentInventorySheetToggled, value);
        }

        public bool IsPackOutDetailToggled
        {
            get => _isPackOutDetailToggled; set => SetProperty(ref _isPackOutDetailToggled, value);
        }

        /// <summary>
        /// Every read of this property creates a new command instance.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.AsyncRelayCommand SubmitCommand =>
            new(OnSubmitAsync);

        /// <summary>
        /// With the toggle on and 3 ready items this is true. With the toggle on and 0 items, or
        /// with the toggle off, it is false.
        /// </summary>
        public override bool CanSubmit =>
            IsContentInventorySheetToggled && _readyToSubmitCsiItemsCount > 0;

        public override async Task Initialize()
        {
            Log("Start.", nameof(Initialize));
            try
            {
                await DialogService.ShowLoadingAsync();

                // The order of these two Adds sets the row order in Items.
                StaticItems.Add(new ContentInventorySheetItemViewModel(OnOpenContentInventorySheetPageAsync));
                StaticItems.Add(new ContentInventorySheetToggleViewModel(OnContentInventorySheetToggledAction));
            }
            catch (Exception ex)
            {
                Log($"Failed during initialization - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}", nameof(Initialize));
                SendException(ex, nameof(Initialize));
                AppInsightsService.RecordException(ex, nameof(Initialize));
            }
            finally
            {
                // This runs even when adding the rows throws, so the toolbar refresh, base
                // initialization and hiding of the loading overlay always happen.
                UpdateToolbarAction?.Invoke();
                await base.Initialize();
                await DialogService.HideLoadingAsync();
            }
            Log("Done", nameof(Initialize));
        }

        protected override async Task OnSubmitAsync()
        {
            var cisInProgress = await GetInProgressContentInventorySheetItemAsync();
            // With an InProgress item, "Yes" calls SubmitSheetAsync(false), which skips the second
            // online confirmation. "No" passes a null action, so nothing is submitted.
            if (cisInProgress is not null && cisInProgress.IsInProgress())
            {
                await DialogService.ConfirmAsync(AppResources.CISItemNotSavedWarning, AppResources.Warning, AppResources.Yes,
                       async () => await SubmitSheetAsync(false), AppResources.No, null);
            }
            else
            {
                await SubmitSheetAsync(true);
            }
        }

        public override async Task ViewAppearedAsync()
        {
            await base.ViewAppearedAsync();

            var claimId = ClaimsService.SelectedClaim?.Id;

            // The count covers only the selected claim's items in the ReadyToSubmit state.
            var csiCount = await _cisRepository.CountAsync(item => item.ClaimId == claimId &&
                item.ItemStatus == ItemStatus.ReadyToSubmit);
            _readyToSubmitCsiItemsCount = csiCount;
            // CanSubmit is computed rather than stored, so its change has to be announced by hand
            // after the count changes.
            OnPropertyChanged(nameof(CanSubmit));
        }

        /// <summary>
        /// This is async void and is handed to the sheet row as its open callback, so no caller
        /// awaits it or sees its exceptions.
        /// </summary>
        private async void OnOpenContentInventorySheetPageAsync()
        {
            var claim = ClaimsService.SelectedClaim;
            if (claim is null)
            {
                return;
            }

            // Once the cached ready count reaches the sheet page's MAX_ITEMS_COUNT, an alert is
            // shown and the sheet page is not opened.
            if (_readyToSubmitCsiItemsCount >= ContentInventorySheetPageViewModel.MAX_ITEMS_COUNT)
            {
                await DialogService.AlertAsync(AppResources.MaxCisItemsCaptured, AppResources.Alert, AppResources.Ok);
                return;
            }

            await NavigationService.GoToAsyncWithLoading(DialogService, "ContentInventorySheetPage");
        }

        /// <summary>
        /// This callback is handed to the toggle row. It copies the row's new state here and then
        /// refreshes the submit status.
        /// </summary>
        private async Task OnContentInventorySheetToggledAction(bool isToggled)
        {
            IsContentInventorySheetToggled = isToggled;
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(CanSubmit));
        }
        private void OnPackOutDetailToggledAction(bool isToggled)
        {
            IsPackOutDetailToggled = isToggled;
        }

        private void NavigateBackToToolbox()
        {
            // Task.Run is not awaited, so the alert's OK callback returns at once while navigation
            // back proceeds.
            Task.Run(async () => await this.NavigationService.GoBackAsync());
        }

        private async Task SubmitSheetAsync(bool showMessage)
        {
            // Online with showMessage set asks for confirmation first. Online without it submits
            // at once, because the user has already confirmed the in-progress warning. Offline
            // always shows the offline confirmation, whatever showMessage is.
            if (Connected && showMessage)
                await DialogService.ConfirmAsync(AppResources.ConfirmContentsInventorySheet,
                    AppResources.Confirmation, AppResources.Submit, async () => await OnSubmitContentsReportAsync(), AppResources.Cancel, null);
            else if (Connected)
                await OnSubmitContentsReportAsync();
            else
                await DialogService.ConfirmAsync(AppResources.OfflineConfirmContentsInventorySheet,
                    AppResources.Confirmation, AppResources.Submit, async () => await OnSubmitContentsReportOfflineAsync(), AppResources.Cancel, null);
        }

        private async Task OnSubmitContentsReportOfflineAsync()
        {
            await DialogService.ShowLoadingAsync(AppResources.Submitting);

            try
            {
                var claimId = ClaimsService.SelectedClaim?.Id;
                var readyToSubmitItems = await _cisRepository.WhereAsync(item => item.ClaimId == claimId &&
                    item.ItemStatus == ItemStatus.ReadyToSubmit);

                // The offline service reports success as a bool and not as a status code.
                var isSuccessful = await _contentInventorySheetService.SubmitContentInventorySheetItemsOfflineAsync(readyToSubmitItems);
                // If the offline submit returns false, nothing is reset, the loading overlay closes
                // and the error alert is shown.
                if (isSuccessful)
                {
                    // The cached count is zeroed and the toggle is switched off so CanSubmit turns
                    // false. The loading overlay is hidden before the alert, and the alert's OK
                    // callback navigates back.
                    _readyToSubmitCsiItemsCount = 0;
                    IsContentInventorySheetToggled = false;
                    OnPropertyChanged(nameof(CanSubmit));
                    await DialogService.HideLoadingAsync();
                    await DialogService.AlertAsync(AppResources.SuccessfullySubmitted, AppResources.Confirmation, AppResources.Ok, NavigateBackToToolbox);
                }
                else
                {
                    await DialogService.HideLoadingAsync();
                    await DialogService.AlertAsync(AppResources.SubmissionReportErrorMessage, AppResources.Error, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported, and the overlay is closed, so the user gets
                // the same error alert as on a failed result.
                Log($"Failed to submit document - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}", nameof(OnSubmitContentsReportOfflineAsync));
                SendException(ex, nameof(OnSubmitContentsReportOfflineAsync));
                await DialogService.HideLoadingAsync();
                await DialogService.AlertAsync(AppResources.SubmissionReportErrorMessage, AppResources.Error, AppResources.Ok);
            }
        }

        private async Task OnSubmitContentsReportAsync()
        {
            try
            {
                await DialogService.ShowLoadingAsync(AppResources.Submitting);
                var readyToSubmitItems = await GetReadyToSubmitContentInventorySheetItemsAsync();
                var result = await _contentInventorySheetService.SubmitContentInventorySheetItemsAsync(readyToSubmitItems);

                // Only a Success status counts. Any other status shows the error alert and leaves
                // the count and toggle as they were.
                if (result.Status == StatusCodes.Success)
                {
                    var inProgressItem = await GetInProgressContentInventorySheetItemAsync();
                    // After a successful submit, an InProgress item for the claim, if one exists,
                    // gets SerialNo "1" and is written back to the repository.
                    if (inProgressItem is not null)
                    {
                        inProgressItem.SerialNo = "1";
                        await _cisRepository.InsertOrReplaceAllAsync([inProgressItem]);
                    }

                    _readyToSubmitCsiItemsCount = 0;
                    IsContentInventorySheetToggled = false;
                    OnPropertyChanged(nameof(CanSubmit));
                    await DialogService.HideLoadingAsync();
                    await DialogService.AlertAsync(AppResources.SuccessfullySubmitted, AppResources.Confirmation, AppResources.Ok, NavigateBackToToolbox);
                }
                else
                {
                    await DialogService.HideLoadingAsync();
                    await DialogService.AlertAsync(AppResources.SubmissionReportErrorMessage, AppResources.Error, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Log($"Failed to submit document - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}", nameof(OnSubmitContentsReportAsync));
                SendException(ex, nameof(OnSubmitContentsReportAsync));
                await DialogService.HideLoadingAsync();
                await DialogService.AlertAsync(AppResources.SubmissionReportErrorMessage, AppResources.Error, AppResources.Ok);
            }
            // This sits after the try/catch, so the event is tracked after success, after a failed
            // status and after a handled exception.
            AppInsightsService.TrackEvent("FIELD_REPORT",
                        "FIELD_REPORT_SUBMIT",
                        "When a user submits field report");
        }

        /// <summary>
        /// Each call returns a new one-element list holding a fresh error row.
        /// </summary>
        private IEnumerable<ReportErrorItemViewModel> GetPartialReportErrorItems() =>
            new List<ReportErrorItemViewModel>()
            {
                new ReportErrorItemViewModel(AppResources.PartialSubmissionReportErrorMessage)
            };

        private IEnumerable<ReportErrorItemViewModel> GetReportErrorItems() =>
            new List<ReportErrorItemViewModel>()
            {
                new ReportErrorItemViewModel(AppResources.SubmissionReportErrorMessage)
            };

        private void ClearErrorItems()
        {
            ErrorItems.Clear();
            // Items is rebuilt on each read, so clearing must raise its notification for views to
            // drop the error rows.
            OnPropertyChangedUpdateSubmitStatus(nameof(Items));
        }

        private async Task SubmitDocumentAsync()
        {
            await DialogService.ShowLoadingAsync(AppResources.Submitting);

            var submitAsPartial = !ClaimsService.SelectedClaim.FirstReportDate.HasValue;

            await DialogService.HideLoadingAsync();

            AppInsightsService.TrackEvent("FIELD_REPORT",
                "FIELD_REPORT_SUBMIT",
                "When a user submits field report");
        }

        /// <summary>
        /// Raised for every change to StaticItems. It keeps Items and the submit status in step
        /// with added rows.
        /// </summary>
        private void ItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChangedUpdateSubmitStatus(nameof(Items));
        }

        /// <summary>
        /// Returns the selected claim's ReadyToSubmit items, which are sent by the online submit.
        /// </summary>
        private async Task<IReadOnlyCollection<ContentInventorySheetItem>> GetReadyToSubmitContentInventorySheetItemsAsync()
        {
            var claimId = ClaimsService.SelectedClaim?.Id;
            var readyToSubmitItems = await _cisRepository.WhereAsync(item => item.ClaimId == claimId &&
                item.ItemStatus == ItemStatus.ReadyToSubmit);
            return readyToSubmitItems;
        }

        /// <summary>
        /// Returns the first InProgress item for the selected claim, or null. It is used both for
        /// the warning before submit and for the SerialNo reset after a successful online submit.
        /// </summary>
        private async Task<ContentInventorySheetItem> GetInProgressContentInventorySheetItemAsync()
        {
            var claimId = ClaimsService.SelectedClaim?.Id;
            var inProgressItem = await _cisRepository.FirstOrDefaultAsync(item => item.ClaimId == claimId &&
                item.ItemStatus == ItemStatus.InProgress);
            return inProgressItem;
        }
    }
}
