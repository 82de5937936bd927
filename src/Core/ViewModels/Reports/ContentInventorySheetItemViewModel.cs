using System.Windows.Input;

namespace Lightning.MAUI.Core.ViewModels.Reports;

/// <summary>
/// Contents report row that opens the content inventory sheet page.
/// </summary>
public sealed class ContentInventorySheetItemViewModel : IContentsReportItem
{
    public ContentInventorySheetItemViewModel(Action openContentInventorySheet)
    {
        Command = new RelayCommand(openContentInventorySheet);
    }

    public ICommand Command { get; }
}
