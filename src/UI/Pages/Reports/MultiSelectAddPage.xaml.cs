/*
 * Code-behind for a report page that adds entries picked from a list to its view model and passes
 * tapped items to the page's item-tapped command.
 */
namespace Lightning.MAUI.UI.Pages.Reports;

using Lightning.MAUI.Core.ViewModels.Reports;

using Microsoft.Maui.Platform;

public partial class MultiSelectAddPage : BaseReportPage
{
    MultiSelectAddPageViewModel _viewModel;

    public MultiSelectAddPage()
    {
        InitializeComponent();

        // The cast throws if the binding context is not a MultiSelectAddPageViewModel.
        _viewModel = (MultiSelectAddPageViewModel)base.BindingContext;
    }

    protected override void Cleanup()
    {
        base.Cleanup();

        if (this._AddPicker.IsFocused)
        {
            this._AddPicker.Unfocus();
        }
    }

    private async void PickerIndexChanged(object sender, EventArgs e)
    {
        // The range check skips the -1 a picker reports when nothing is selected.
        if (sender is Picker picker && picker.SelectedIndex > -1 && picker.SelectedIndex < _viewModel.AllItems.Count)
        {
            await _viewModel.AddItem(_viewModel.AllItems[_AddPicker.SelectedIndex]);
        }
    }

    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is EditItemViewModel model)
        {
            var pageViewModel = (IReportPageViewModel)BindingContext;
            if (pageViewModel.ItemTappedCommand.CanExecute(model))
            {
                pageViewModel.ItemTappedCommand.Execute(model);
            }
        }
    }
}
