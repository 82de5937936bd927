/*
 * Selectable option whose checked state notifies bindings when changed.
 */
namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class SingleSelectItemViewModel : ItemViewModel
{
    private bool _IsChecked;
    public bool IsChecked
    {
        get { return _IsChecked; }
        set { SetProperty(ref _IsChecked, value); }
    }
}
