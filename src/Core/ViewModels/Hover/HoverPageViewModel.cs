/*
 * Builds the main hover page with two entries. One is an interior report item that starts a job;
 * the other opens the exterior page. Initialize adds both entries. If that fails, the exception is
 * logged and sent to both error channels. Either way the toolbar is refreshed and base
 * initialization runs. The page does not subscribe to job submissions, so its items are refreshed
 * only by their own constructors.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Resources;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Hover;

using System.Collections.ObjectModel;

public sealed class HoverPageViewModel : BaseClaimDetailsPageViewModel
{
    public override string PageName => AppResources.HoverReportTitle;

    public override ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>();

    public override ObservableCollection<MenuItem> ClaimHeaderOptions => new ObservableCollection<MenuItem>() { _MenuItemFactory.CallInsuredMenuItem };

    /// <summary>
    /// Resolved from the service provider on every read rather than stored.
    /// </summary>
    private IHoverService HoverService => ServiceProvider.GetService<IHoverService>();
    private ObservableCollection<IHoverReportItem> StaticItems { get; } = new ObservableCollection<IHoverReportItem>();

    /// <summary>
    /// A fresh copy on each read, so later changes to StaticItems are not seen through an earlier
    /// result.
    /// </summary>
    public ICollection<IHoverReportItem> Items => StaticItems.ToList();

    public override void ViewAppearing()
    {
        base.ViewAppearing();
        UpdateToolbarAction?.Invoke();
    }

    public override async Task Initialize()
    {
        Log("Start.");
        try
        {
            StaticItems.Add(new HoverReportItemViewModel(AppLauncherService, DialogService, ClaimsService, HoverService, AppSettingsService, HoverReportType.Interior, AppResources.HoverInteriorReportTitle));
            // The exterior entry needs no hover or dialog services because it only navigates.
            StaticItems.Add(new HoverOpenExteriorPageItemViewModel(ClaimsService, NavigationService, AppResources.HoverExteriorReportTitle));
        }
        catch (Exception ex)
        {
            Log($"Failed during HoverPage initialization - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}");
            SendException(ex);
            AppInsightsService.RecordException(ex); // this is a duplicate of the above call for the purposing of splitting the issue into their own traces in App Insights.
        }
        finally
        {
            UpdateToolbarAction?.Invoke();
            await base.Initialize();
        }

        Log("Done");
    }
}
