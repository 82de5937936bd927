/*
 * Report page showing the inspection service's report items as a single-choice list. Initialize
 * wraps each option and restores any saved choice by matching the option id. Selecting an item
 * checks only that item, then opens the page for its option. The page can complete once any item
 * is checked.
 */
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class SingleSelectPageViewModel : BaseReportPageViewModel
{
    private IEnumerable<SingleSelectItemViewModel> _items;
    private Command<SingleSelectItemViewModel> _ItemSelectedCommand;

    public SingleSelectPageViewModel(IInspectionService inspectionService) : base(inspectionService)
    {
    }

    public override string PageName => "Single Select";

    public IEnumerable<SingleSelectItemViewModel> Items
    {
        get { return _items; }
        set { SetProperty(ref _items, value); }
    }

    public Command<SingleSelectItemViewModel> ItemSelectedCommand => _ItemSelectedCommand ??= new Command<SingleSelectItemViewModel>(async x => await ItemSelected(x));

    public override async Task Initialize()
    {
        await base.Initialize();

        Items = InspectionService.ReportItems
            .Select(option => new SingleSelectItemViewModel()
            {
                Option = option
            }).ToList();

        // If the saved id matches no option, the list starts with nothing checked.
        if (InspectionService.CurrentPageFormOptionIdResult.HasValue)
        {
            var savedOption = Items
                .FirstOrDefault(optionViewModel => optionViewModel.Option.Id == InspectionService.CurrentPageFormOptionIdResult);
            if (savedOption != null)
            {
                MarkItemChecked(savedOption);
            }
        }
    }

    /// <summary>
    /// True when at least one item is checked; MarkItemChecked keeps it to one.
    /// </summary>
    public override bool CanComplete => Items.Count(s => s.IsChecked) > 0;

    private async Task ItemSelected(SingleSelectItemViewModel item)
    {
        MarkItemChecked(item);
        await OpenSelectedPage(item.Option);
    }

    private void MarkItemChecked(SingleSelectItemViewModel item)
    {
        // Clearing every item first leaves exactly one checked. CanComplete is computed, so its
        // change is raised by hand.
        foreach (var itemViewModel in Items)
        {
            itemViewModel.IsChecked = false;
        }

        item.IsChecked = true;
        OnPropertyChanged(nameof(CanComplete));
    }
}
