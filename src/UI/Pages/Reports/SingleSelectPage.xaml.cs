/*
 * Report page that builds its XAML-declared layout when constructed.
 */
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class SingleSelectPage : BaseReportPage
{
    public SingleSelectPage(SingleSelectPageViewModel viewModel)
    {
        // Creates the controls declared in this page's XAML markup.
        InitializeComponent();
    }
}
