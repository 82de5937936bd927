/*
 * Backs the activity log page: Initialize adds one log item, built from the inherited services, to
 * a private observable list. Items exposes a copy of that list. If building the item fails, the
 * error is logged with the claim id and connection state and then reported. The toolbar refresh
 * and base initialization run in the finally block either way.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.ActivityLog;

public class ActivityLogPageViewModel : BaseClaimDetailsPageViewModel
{
    public override string PageName => AppResources.ActivityLogPageTitle;
    /// <summary>
    /// A new empty collection is returned on every read, so this page offers no menu options.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions => new();
    public override ObservableCollection<MenuItem> ClaimHeaderOptions => new()
    {
        _MenuItemFactory.CallInsuredMenuItem
    };

    /// <summary>
    /// ToList copies on every read, so callers get a snapshot that does not follow later additions.
    /// </summary>
    public ICollection<IActivityLogItem> Items => StaticItems.ToList();

    public override void ViewAppearing()
    {
        base.ViewAppearing();
        UpdateToolbarAction?.Invoke();
    }

    public override async Task Initialize()
    {
        try
        {
            StaticItems.Add(new LogItemViewModel(
                AppLauncherService,
                NavigationService,
                DialogService,
                ClaimsService,
                AppSettingsService));
        }
        catch (Exception ex)
        {
            Log(($"Failed during ActivityLog initialization -"
                + $" ClaimId: {ClaimsService?.SelectedClaim?.Id},"
                + $" Online: {AppService.Connected}, Message: {ex.Message}"));
            SendException(ex);
            AppInsightsService.RecordException(ex);
        }
        finally
        {
            UpdateToolbarAction?.Invoke();
            await base.Initialize();
        }
    }

    private ObservableCollection<IActivityLogItem> StaticItems { get; } = new();
}
