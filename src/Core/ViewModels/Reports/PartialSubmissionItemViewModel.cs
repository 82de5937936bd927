using Lightning.MAUI.Core.Infrastructure;
namespace Lightning.MAUI.Core.ViewModels.Reports;
/// <summary>
/// Field report toggle that routes changes through its command. Setting the toggle to a new value
/// executes the command, which passes the current toggle value to the owner's callback. The item
/// starts enabled.
/// </summary>
public sealed class PartialSubmissionItemViewModel : ObservableObject, IFieldReportItem
{
    public PartialSubmissionItemViewModel(Action<bool> toggledAction)
    {
        _toggledAction = toggledAction;
        Command = new CommandExt(PartialSubmissionToggled);
        IsPartialSubmissionEnabled = true;
    }

    private bool _isPartialSubmissionEnabled;
    private bool _isPartialSubmissionToggled;
    private readonly Action<bool> _toggledAction;

    public bool IsPartialSubmissionEnabled
    {
        get { return _isPartialSubmissionEnabled; }
        set { SetProperty(ref _isPartialSubmissionEnabled, value); }
    }

    public bool IsPartialSubmissionToggled
    {
        get => _isPartialSubmissionToggled;
        set
        {
            if (!SetProperty(ref _isPartialSubmissionToggled, value))
                return;

            // Execute gets null because PartialSubmissionToggled reads the property instead.
            // Example: false to true calls the callback with true.
            Command?.Execute(null);
        }
    }

    public ICommandExt Command { get; }

    private void PartialSubmissionToggled()
    {
        _toggledAction?.Invoke(IsPartialSubmissionToggled);
    }
}
