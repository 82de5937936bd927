/*
 * Code-behind for a report page; its content comes from BaseReportPage and XAML.
 */
using Lightning.MAUI.UI.Views.Reports;

namespace Lightning.MAUI.UI.Pages.Reports
{
    public partial class MandatorySelectPage : BaseReportPage
    {
        public MandatorySelectPage()
        {
            // Loads the controls declared in this page's XAML markup.
            InitializeComponent();
        }
    }
}
