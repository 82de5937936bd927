/*
 * Builds the toolbox list for the selected claim. Initialize adds a Hover report item only when
 * Hover is enabled in settings and the claim is not IsTaskPlus, then adds the contents report
 * item. Any failure is logged and reported. The toolbar refresh and base initialization still run
 * from finally.
 */
using Lightning.MAUI.Resources;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
#nullable enable

using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.Core.ViewModels.Toolbox;

public sealed class ToolboxPageViewModel : BaseClaimDetailsPageViewModel
{
  private ObservableCollection<IToolboxItem> StaticItems { get; } = new();

  private IHoverService HoverService => ServiceProvider.GetService<IHoverService>();

  public override string PageName => AppResources.ToolboxPageTitle;

  /// <summary>
  /// Each read returns a new empty collection, so this page has no menu options.
  /// </summary>
  public override ObservableCollection<MenuItem> MenuOptions => new();

  /// <summary>
  /// Each read returns a new copy, so later additions to StaticItems do not appear in a list
  /// already bound.
  /// </summary>
  public ICollection<IToolboxItem> Items => StaticItems.ToList();

  public override ObservableCollection<MenuItem> ClaimHeaderOptions => new()
  {
     _MenuItemFactory.CallInsuredMenuItem
  };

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
      // If SelectedClaim is null this throws before any item is added, and the catch leaves the
      // list empty.
      if (AppSettingsService.CoreApplicationSettings.IsHoverEnabled && !ClaimsService.SelectedClaim.IsTaskPlus)
      {
        StaticItems.Add(new HoverReportToolboxItemViewModel(NavigationService));
      }

      StaticItems.Add(new ContentsReportItemViewModel(NavigationService, DialogService));
    }
    catch (Exception ex)
    {
      Log($"Failed during Toolbox initialization - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}");
      SendException(ex);
      AppInsightsService.RecordException(ex);
    }
    finally
    {
      UpdateToolbarAction?.Invoke();
      await base.Initialize();
    }

    Log("Done");
  }
}
