/*
 * Error message entry usable in both field and contents report lists; its command does nothing
 * when executed.
 */
using Lightning.MAUI.Core.Infrastructure;
namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class ReportErrorItemViewModel : IFieldReportItem, IContentsReportItem
{
    public ReportErrorItemViewModel(string errorMessage)
    {
        ErrorMessage = errorMessage;
        Command = new CommandExt(() => { });
    }

    public string ErrorMessage { get; set; }

    public ICommandExt Command { get; }
}
