/*
 * A removable list item that can also be edited. EditCommand hands this item to the edit callback
 * given to the constructor, while removal goes through the base with removeAction.
 * SelectActionMessage fills a resource format with the option's text.
 */
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public sealed class EditItemViewModel : RemoveItemViewModel
    {
        private readonly Action<EditItemViewModel> _EditAction;

        public RelayCommand EditCommand { get; }

        public EditItemViewModel(Action<EditItemViewModel> editAction, Action<RemoveItemViewModel> removeAction) : base(removeAction)
        {
            _EditAction = editAction;
            EditCommand = new RelayCommand(Edit);
            OnPropertyChanged(nameof(EditCommand));
        }

        private void Edit()
        {
            // If the edit callback is null, the command does nothing.
            _EditAction?.Invoke(this);
        }

        /// <summary>
        /// This reads Option.OptionText from the base item to build the long-tap message.
        /// </summary>
        public override string SelectActionMessage => string.Format(
            AppResources.MultiSelectLongTapAletMessageFormat, Option.OptionText);
    }
}
