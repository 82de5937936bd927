/*
 * Page adding nothing to BaseReportPage except loading its XAML-declared layout.
 */
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class MandatorySelectAddPage : BaseReportPage
{
    public MandatorySelectAddPage()
    {
        InitializeComponent();
    }
}
