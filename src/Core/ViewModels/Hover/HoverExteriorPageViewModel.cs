/*
 * Builds the exterior report page, which lists two report items: one for the roof and one for the
 * full exterior. Initialize adds both items, refreshes the toolbar and runs base initialization,
 * and only then subscribes to the hover service's job-submitted event. ViewDisappearing removes
 * that subscription. While subscribed, each submitted job makes every item re-check its enabled
 * state. Because the roof and full exterior items check each other's stored deep link, submitting
 * one type can disable the other.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Resources;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using Lightning.MAUI.Core.Plugins.Validation;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Hover;

public sealed class HoverExteriorPageViewModel : BaseClaimDetailsPageViewModel
{
    public HoverExteriorPageViewModel(IAppSettingsService appSettingsService, IAppLauncherService appLauncherService, IHoverService hoverService, IClaimsService claimsService, IValidationService validationService)
    {
        _appSettingsService = appSettingsService;
        _appLauncherService = appLauncherService;
        _hoverService = hoverService;
        _claimsService = claimsService;
    }

    public override string PageName => AppResources.HoverExteriorReportTitle;
    public override ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>();
    public override ObservableCollection<MenuItem> ClaimHeaderOptions => new ObservableCollection<MenuItem>() { _MenuItemFactory.CallInsuredMenuItem };

    private ObservableCollection<IHoverReportItem> StaticItems { get; } = new ObservableCollection<IHoverReportItem>();

    private readonly IAppSettingsService _appSettingsService;
    private readonly IAppLauncherService _appLauncherService;
    private readonly IHoverService _hoverService;
    private readonly IClaimsService _claimsService;

    /// <summary>
    /// Returns a new list on each read, so callers get a snapshot rather than the live collection.
    /// </summary>
    public ICollection<IHoverReportItem> Items => StaticItems.ToList();

    public override void ViewAppearing()
    {
        base.ViewAppearing();
        UpdateToolbarAction?.Invoke();
    }

    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        UpdateToolbarAction?.Invoke();

        // Undoes the subscription made at the end of Initialize, so a page that has left the
        // screen stops refreshing its items on job submissions.
        _hoverService.HoverJobSubmitted -= OnHoverJobSubmitted;
    }

    public override async Task Initialize()
    {
        Log("Start.");
        try
        {
            // If building either item throws, the exception is logged and reported instead of
            // rethrown, and the finally block still completes initialization.
            StaticItems.Add(new HoverReportItemViewModel(_appLauncherService, DialogService, _claimsService, _hoverService, _appSettingsService, HoverReportType.Roof, AppResources.HoverRoofExteriorReportTitle));
            StaticItems.Add(new HoverReportItemViewModel(_appLauncherService, DialogService, _claimsService, _hoverService, _appSettingsService, HoverReportType.FullExterior, AppResources.HoverFullExteriorReportTitle));
        }
        catch (Exception ex)
        {
            Log($"Failed during HoverExteriorReportPage initialization - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}");
            SendException(ex);
        }
        finally
        {
            UpdateToolbarAction?.Invoke();
            await base.Initialize();
        }

        // Subscribed only after the finally block, so if base initialization throws, this page
        // never listens for submitted jobs.
        _hoverService.HoverJobSubmitted += OnHoverJobSubmitted;
        Log("Done");
    }

    private void OnHoverJobSubmitted(object sender, IHoverReportItem e)
    {
        // The sender and the submitted item are ignored; every listed item re-runs its own enabled
        // check.
        foreach (var item in StaticItems)
        {
            item.Refresh();
        }
    }

}
