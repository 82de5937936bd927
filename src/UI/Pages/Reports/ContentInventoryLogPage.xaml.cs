/*
 * Shows a contents inventory log under the contents-report claim header; tapping a group header
 * asks the view model to expand or collapse that group, unless it is busy or the command refuses.
 */
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.UI.Components;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class ContentInventoryLogPage : BaseClaimDetailsPage
{
	public ContentInventoryLogPage()
	{
		InitializeComponent();
	}
    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ContentsReport;


    private void LogGroupHeaderTapped(object? sender, TappedEventArgs e)
    {
        // Only taps on a Grid bound to a log group are handled; others are ignored.
        if (sender is Grid grid && grid.BindingContext is ContentInventoryLogGroup item)
        {
            var viewModel = BindingContext as ContentInventoryLogPageViewModel;
            if (!viewModel.IsBusy && viewModel.ExpandOrCollapseGroupCommand.CanExecute(item))
            {
                viewModel.ExpandOrCollapseGroupCommand.Execute(item);
            }
        }
    }
}
