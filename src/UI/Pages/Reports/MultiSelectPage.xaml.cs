/*
 * Report page code-behind whose constructor only builds the layout declared in XAML.
 */
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.UI.Views.Reports;
using Microsoft.Maui.Layouts;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class MultiSelectPage : BaseReportPage
{
    public MultiSelectPage()
    {
		// Creates the XAML-declared controls; they don't exist before this call.
		InitializeComponent();
    }
}
