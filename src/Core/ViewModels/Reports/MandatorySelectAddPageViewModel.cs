/*
 * Lets the user add options to a mandatory-select list by title and remove the custom ones. The
 * add command opens a prompt checked by ValidateName, and AddItem saves the accepted title through
 * the inspection service. Custom options become removable items whose callback deletes the node.
 * Both paths then rebuild Items on the UI thread.
 */
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using System.Linq;
using Microsoft.Maui.ApplicationModel;

using CommunityToolkit.Mvvm.Input;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class MandatorySelectAddPageViewModel : MandatorySelectPageViewModel
{
    public override string PageName => base.PageName + "Add";
    public string AddTitle => InspectionService.MandatorySelectAddItemTitle;

    RelayCommand _AddItemCommand;
    /// <summary>
    /// Built on first access and reused afterwards.
    /// </summary>
    public RelayCommand AddItemCommand => _AddItemCommand ?? (_AddItemCommand = new RelayCommand(ShowAddItemPromt));

    public MandatorySelectAddPageViewModel(IInspectionService inspectionService, IMediaService mediaService) : base(inspectionService, mediaService)
    {
    }

    protected override ItemViewModel ConvertToItem(OptionItem option)
    {
        // Only options flagged IsCustom get a remove callback; others keep the base conversion.
        return option.IsCustom ? new RemoveItemViewModel(RemoveItem) { Option = option } : base.ConvertToItem(option);
    }

    private async void ShowAddItemPromt()
    {
        await DialogService.ShowPrompt("Enter a title", string.Empty, AppResources.Ok, AppResources.Cancel, AddItem, null, string.Empty, "Offset", ValidateName, false);
    }

    private bool ValidateName(string name)
    {
        var trimmedLowerName = name.Trim().ToLower();
        // Case-insensitive duplicate check: input " Roof " becomes "roof" and is rejected if any
        // item's text is "Roof"; blank input is rejected.
        return !string.IsNullOrWhiteSpace(trimmedLowerName) && !Items.Any(x => x.Option.OptionText.ToLower() == trimmedLowerName);
    }

    private async void AddItem(string title)
    {
        await InspectionService.AddItemToForm(title);
        // Runs only after the awaited save, so InitItems rebuilds from updated data before
        // bindings are told Items changed.
        await MainThread.InvokeOnMainThreadAsync(() => { InitItems(); OnPropertyChanged(nameof(Items)); });
    }

    private async void RemoveItem(ItemViewModel item)
    {
        await InspectionService.DeleteNodeWithId(item.Option.Id, true, false);
        // The list is refreshed only after the deletion completes.
        await MauiThreadDispatcher.DispatchAsync(() => { InitItems(); OnPropertyChanged(nameof(Items)); });
    }
}
