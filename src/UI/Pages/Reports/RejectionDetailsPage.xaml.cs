/*
 * Replaces the navigation bar's back arrow with a toolbar item that runs the bound view model's
 * cancel command.
 */
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.UI.Extensions;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class RejectionDetailsPage : BasePage
{
    public RejectionDetailsPage()
    {
        this.InitializeComponent();

        // The cast happens at tap time, so BindingContext must hold a
        // RejectionDetailsPageViewModel by then.
        ToolbarItem backButton = new ToolbarItem(String.Empty, "cancel", () =>
        {
            ((RejectionDetailsPageViewModel)BindingContext).CancelCommand.ExecuteAsync(null).ConfigureAwait(false);
        });

        this.ToolbarItems.Add(backButton);

        NavigationPage.SetHasBackButton(this, false);
    }
}
