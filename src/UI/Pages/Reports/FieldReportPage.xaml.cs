/*
 * Loads the field report page's XAML and tells the claim details base page to use the field report
 * header configuration.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.UI.Components;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class FieldReportPage : BaseClaimDetailsPage
{
    public FieldReportPage()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            // Load failures are logged, not rethrown, so construction still completes.
            Logger.LogException(nameof(Exception), ex);
        }
    }

    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.FieldReport;
}
