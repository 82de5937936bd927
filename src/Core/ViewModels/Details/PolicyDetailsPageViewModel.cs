/*
 * Supplies the policy details page with the insured's section title, contact, phone and email,
 * each read through the ...ByLOB extension methods on the selected claim. It also exposes the
 * call-insured menu item.
 */
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Details;

public class PolicyDetailsPageViewModel : BaseClaimDetailsPageViewModel
{

    public override string PageName => AppResources.PolicyDetailsPageTitle;
    protected override void OnClaimServiceSet()
    {
        base.OnClaimServiceSet();
        // Phone and email notifications are raised again once the claims service is set. Each
        // getter returns null while no claim is selected.
        OnPropertyChangedUpdateSubmitStatus(nameof(InsuredPhoneByLOB));
        OnPropertyChangedUpdateSubmitStatus(nameof(InsuredEmailByLOB));
    }

    public string ContactInfoSectionTitle => ClaimsService.SelectedClaim?.InsuredSectionTitleByLOB();
    public string InsuredContactByLOB => ClaimsService.SelectedClaim?.InsuredContactByLOB();
    public string InsuredPhoneByLOB => ClaimsService.SelectedClaim?.InsuredPhoneByLOB();
    public string InsuredEmailByLOB => ClaimsService.SelectedClaim?.InsuredEmailByLOB();
    public Helpers.MenuItem CallInsuredDetails => _MenuItemFactory.CallInsuredMenuItem;
}
