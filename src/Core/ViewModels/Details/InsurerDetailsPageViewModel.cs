/*
 * Gives the insurer details page its title and exposes the shared call-insurer menu item for
 * binding.
 */
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Details;

public sealed class InsurerDetailsPageViewModel : BaseClaimDetailsPageViewModel
{
    public override string PageName => AppResources.InsurerDetailsPageTitle;
    public Helpers.MenuItem CallInsurerDetails => _MenuItemFactory.CallInsurerMenuItem;
}
