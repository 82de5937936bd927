/*
 * Lists the inspection service's report items as selectable entries sorted by Order, and rebuilds
 * that list whenever an item is toggled or the node is initialised. Toggling goes through the
 * service first, and then the list is rebuilt from the updated report items.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public partial class MultiSelectPageViewModel : BaseReportPageViewModel
    {
        [ObservableProperty] private ObservableCollection<ItemViewModel> _Items;

        /// <summary>
        /// After Initialize builds the list, this flag is false, so the next NodeInitialised call
        /// skips one rebuild. That call sets the flag back to true, so later node initialisations
        /// rebuild again.
        /// </summary>
        private bool _ShouldInitItems = true;

        public MultiSelectPageViewModel(IInspectionService inspectionService) : base(inspectionService)
        {
        }

        public override string PageName => "MutliSelect";

        public override Task Initialize()
        {
            InitItems();
            _ShouldInitItems = false;
            return base.Initialize();
        }

        /// <summary>
        /// This can be overridden so subclasses create other item types. Here, each item calls
        /// ToggleItem when it is toggled.
        /// </summary>
        protected virtual ItemViewModel OptionToItem(OptionItem option)
        {
            return new MultiSelectItemViewModel(ToggleItem) { Option = option };
        }

        private void ToggleItem(MultiSelectItemViewModel item)
        {
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                // First update the toggle at the node level
                await InspectionService.ToggleMultiSelectOptionWithId(item.Option.Id);
                
                // Update the status in the item
                InitItems();
                
                // Force to refresh the display
                OnPropertyChanged(nameof(Items));
                InitItems();
            });
        }

        protected void InitItems()
        {
            var itemsToAdd = InspectionService.ReportItems.Select(OptionToItem).ToList();
            Items = new ObservableCollection<ItemViewModel>(itemsToAdd.OrderBy(x => x.Option.Order));
        }

        protected override void NodeInitialised()
        {
            base.NodeInitialised();
            if (_ShouldInitItems)
            {
                InitItems();
            }
            _ShouldInitItems = true;
        }
    }
}
