/*
 * Shows the selected claim's rejection code and notes. It offers a command to go back and one to
 * open the field report page for edits.
 */
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Reports;

public class RejectionDetailsPageViewModel : BasePageViewModel
{
    public RejectionDetailsPageViewModel(IClaimsService claimsService)
    {
        ClaimsService = claimsService;
    }

    public override string PageName => AppResources.RejectionDetailsPageTitle;

    private IClaimsService _ClaimsService;
    public IClaimsService ClaimsService
    {
        get { return _ClaimsService; }
        protected set { SetProperty(ref _ClaimsService, value); }
    }

    /// <summary>
    /// Read from the selected claim on every access, with no change notification of their own.
    /// </summary>
    public string RejectCode => ClaimsService.SelectedClaim.RejectReasonCode;
    public string RejectDescription => ClaimsService.SelectedClaim.RejectNotes;

    private AsyncRelayCommand _CancelCommand;
    /// <summary>
    /// Both commands are created on first access and reused afterwards.
    /// </summary>
    public AsyncRelayCommand CancelCommand => _CancelCommand ??= new AsyncRelayCommand(Cancel);

    private RelayCommand _MakeEditsCommand;
    public RelayCommand MakeEditsCommand => _MakeEditsCommand ??= new RelayCommand(MakeEdits);

    private async Task Cancel()
    {
        await NavigationService.GoBackAsync();
    }

    private void MakeEdits()
    {
        // The navigation task is not awaited, so MakeEdits returns before navigation finishes.
        NavigationService.GoToAsync("FieldReportPage");
    }
}
