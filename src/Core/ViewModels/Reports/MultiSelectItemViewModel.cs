/*
 * An item in a multi-select list whose toggle command passes the item itself back to the action
 * supplied by the owning page. The command is created on first read and reused after that.
 */
using CommunityToolkit.Mvvm.Input;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class MultiSelectItemViewModel : ItemViewModel
{
    private readonly Action<MultiSelectItemViewModel> _ToggleSelectedAction;
    private RelayCommand _ToggleSelectedCommand;

    public MultiSelectItemViewModel(Action<MultiSelectItemViewModel> toggleSelectedAction)
    {
        _ToggleSelectedAction = toggleSelectedAction;
        OnPropertyChanged(nameof(ToggleSelectedCommand));
    }

    public RelayCommand ToggleSelectedCommand => _ToggleSelectedCommand ??= new RelayCommand(ToggleSelected);

    private void ToggleSelected()
    {
        _ToggleSelectedAction?.Invoke(this);
    }
}
