/*
 * Builds this page from its XAML markup and overrides the base page's ClaimPageType to return
 * ClaimHeaderConfiguration.ContentsReport.
 */
using Lightning.MAUI.UI.Components;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class ContentsReportPage : BaseClaimDetailsPage
{
    public ContentsReportPage()
    {
        InitializeComponent();
    }

    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ContentsReport;
}
