/*
 * Report page built on BaseReportPage that only loads its XAML-declared layout.
 */
using Lightning.MAUI.Core.ViewModels.Reports;
using Microsoft.Maui.Controls;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class AreaPage : BaseReportPage
{
    public AreaPage()
    {
        InitializeComponent();
    }
}
