/*
 * Extends the multi-select page so the user can add items from the service's addable list, rename
 * them and remove them. Items are built as edit items whose callbacks open a rename prompt or a
 * remove confirmation. Confirmed changes update both the local item and the inspection service's
 * node. AddItem adds through the service and then rebuilds the list. Each time the view appears,
 * options are refreshed from the service's report items and the error flags are recomputed.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using System.Collections.ObjectModel;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public sealed class MultiSelectAddPageViewModel : MultiSelectPageViewModel
    {
        public MultiSelectAddPageViewModel(IInspectionService inspectionService) : base(inspectionService)
        {
        }

        public override string PageName => $"{base.PageName}Add";

        public ObservableCollection<AddableFormItem> AllItems => InspectionService.AddableFormItems;

        public string AddTitle => AppResources.MultiSelectAddTitle;

        /// <summary>
        /// Each read builds a new collection holding the three menu items from the factory.
        /// </summary>
        public override ObservableCollection<MenuItem> MenuOptions =>
        [
            _MenuItemFactory.CaptureTneMenuItem,
            _MenuItemFactory.GalleryMenuItem,
            _MenuItemFactory.FieldReportMenuItem
        ];

        protected override ItemViewModel OptionToItem(OptionItem option)
        {
            return new EditItemViewModel(ShowRenamePrompt, ShowRemovePrompt) { Option = option };
        }

        /// <summary>
        /// Re-sync pending node with the InspectionService
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                await UpdateOptions();
            });
        }

        public async Task AddItem(AddableFormItem item)
        {
            Log($"Item: {item?.Name} / {item?.Id}");
            await InspectionService.AddItemToForm(item);
            InitItems();
        }

        /// <summary>
        /// After a 200 ms delay, the service's report items are keyed by Id. Items whose Id is
        /// absent keep their old option, and ToDictionary throws if two report items share an Id.
        /// </summary>
        private async Task UpdateOptions()
        {
            await Task.Delay(200);
            var newStatus = InspectionService.ReportItems.ToDictionary(s => s.Id);

            // Update menu items to latest available services
            foreach (var item in Items.Where(item => newStatus.ContainsKey(item.Option.Id)))
            {
                item.Option = newStatus[item.Option.Id];
            }

            // Determine if any other item is in-progress with a extra condition:
            // If the items is Complete, ignore it for in-progress check and focus on Not Completed
            var inProgress = Items.FirstOrDefault(a => a.Option.Status == AppResources.InProgressText);
            var completed = Items.FirstOrDefault(a => a.Option.Status == AppResources.CompleteText);
            var notCompleted = Items.FirstOrDefault(a => a.Option.Status != AppResources.CompleteText);
            // showError is true when any item is in progress, or when at least one item is
            // complete and at least one is not. For example, one complete item and one with
            // another status give true, so the other item shows its error image. If every item is
            // complete, or none is complete and none is in progress, the result is false.
            var showError = inProgress != null || (completed != null && notCompleted != null);
            // This will show error images for any other items that is not complete in current form or gallery
            foreach (var item in Items)
            {
                bool isCompleted = item.Option.Status == AppResources.CompleteText;
                item.IsErrorImageVisible = !isCompleted && showError;
            }
        }

        private async void ShowRenamePrompt(EditItemViewModel item)
        {
            await DialogService.ShowPrompt(AppResources.MultiSelectEditAletTitle, string.Empty, AppResources.Ok,
                AppResources.Cancel, newName =>
                {
                    Rename(item, newName);
                }, initialValue: item.Option.OptionText, placeholder: AppResources.MultiSelectEditAletPlaceholder,
                isValidData: ValidateNewName);
        }

        /// <summary>
        /// Only the input is trimmed, and the check ignores case. With an existing "Kitchen",
        /// entering " kitchen " is rejected, and so is a blank name.
        /// </summary>
        private bool ValidateNewName(string newName)
        {
            var trimmedLowerNewName = newName.Trim().ToLower();
            return !string.IsNullOrWhiteSpace(trimmedLowerNewName) && !Items.Any(x => x.Option.OptionText.ToLower() == trimmedLowerNewName);
        }

        private void Rename(EditItemViewModel item, string newName)
        {
            // An unchanged name leads to no service call. Otherwise the local text and the service
            // node are both updated, and the change is logged.
            if (item.Option.OptionText != newName)
            {
                item.Option.OptionText = newName;
                InspectionService.RenameNodeWithId(item.Option.Id, newName);
                Log($"Node: {item.Option.Id}, Name: {newName}");
            }
        }

        private void ShowRemovePrompt(RemoveItemViewModel item)
        {
            DialogService.ConfirmAsync(string.Empty,
                string.Format(AppResources.MultiSelectRemoveAletTitleFormat, item.Option.OptionText),
                AppResources.Ok, () =>
                {
                    Remove(item);
                }, AppResources.Cancel, null);
        }

        private void Remove(RemoveItemViewModel item)
        {
            // The item is removed from the local collection first, and then the service deletes
            // the node with the same Id.
            Items.Remove(item);
            InspectionService.DeleteNodeWithId(item.Option.Id);
            Log($"Node: {item.Option.Id}");
        }
    }
}
