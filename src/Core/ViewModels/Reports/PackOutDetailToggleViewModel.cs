/*
 * Toggle row for the contents report with fixed inventory-sheet text. Changing the toggle calls
 * the supplied callback with the new value. The enabled and error-image flags only notify
 * bindings.
 */
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Infrastructure;
namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class PackOutDetailToggleViewModel : ObservableObject, IContentsReportItem
{
    public PackOutDetailToggleViewModel(Action<bool> toggled, string iconUrl = null)
    {
        Text = AppResources.ContentsInventorySheetTitle;
        _toggled = toggled;
    }

    private bool _isPackOutDetailToggled;
    private bool _isPackOutDetailEnabled;
    private bool _isErrorImageVisible;
    private readonly Action<bool> _toggled;

    public string Text { get; }

    public bool IsPackOutDetailToggled
    {
        get { return _isPackOutDetailToggled; }
        set
        {
            // SetProperty returns false when the value is unchanged, so setting true while already
            // true does not call the callback.
            if (!SetProperty(ref _isPackOutDetailToggled, value))
                return;
            _toggled?.Invoke(IsPackOutDetailToggled);
        }
    }

    public bool IsPackOutDetailEnabled
    {
        get { return _isPackOutDetailEnabled; }
        set { SetProperty(ref _isPackOutDetailEnabled, value); }
    }

    public bool IsErrorImageVisible
    {
        get { return _isErrorImageVisible; }
        set { SetProperty(ref _isErrorImageVisible, value); }
    }

    public string Description { get; set; }

    public ICommandExt Command { get; }
}
