/*
 * List item whose remove command hands this item to a removal callback supplied by its owner.
 */
namespace Lightning.MAUI.Core.ViewModels.Reports;

public class RemoveItemViewModel : ItemViewModel
{
    private readonly Action<RemoveItemViewModel> _RemoveAction;
    public RemoveItemViewModel(Action<RemoveItemViewModel> removeAction)
    {
        _RemoveAction = removeAction;
        RemoveCommand = new RelayCommand(Remove);
        OnPropertyChanged(nameof(RemoveCommand));
    }

    public RelayCommand RemoveCommand { get; }

    void Remove()
    {
        _RemoveAction?.Invoke(this);
    }
}
