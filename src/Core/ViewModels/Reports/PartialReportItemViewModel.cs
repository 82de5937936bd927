/*
 * Toggle row for a partial report; it calls a callback on each real change and derives a report
 * builder name from its description.
 */
namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class PartialReportItemViewModel : ObservableObject
{
    private bool _isPartialReportToggled;
    private readonly Action _toggled;

    public PartialReportItemViewModel(string description, Action toggled)
    {
        ReportDescription = description;
        _toggled = toggled;
    }

    public bool IsPartialReportToggled
    {
        get { return _isPartialReportToggled; }
        set
        {
            // The callback runs only when the value actually changes and gets no argument, so the
            // owner must read the toggle state itself.
            if (!SetProperty(ref _isPartialReportToggled, value)) return;
            _toggled?.Invoke();
        }
    }

    private bool _isErrorImageVisible;

    public bool IsErrorImageVisible
    {
        get { return _isErrorImageVisible; }
        set { SetProperty(ref _isErrorImageVisible, value); }
    }

    public string ReportDescription { get; set; }

    /// <summary>
    /// Example: "Photo Sheet Report" loses its spaces to become "PhotoSheetReport", then
    /// "PhotosheetReport", then "Photosheet", and ends as "PhotosheetReportBuilder". Every
    /// occurrence of "Report" is removed. A null description throws.
    /// </summary>
    public string ReportBuilderName => ReportDescription.Replace(" ", "").Replace("PhotoSheet", "Photosheet").Replace("Report", "") + "ReportBuilder";
}
