/*
 * A claim details page that uses the contents-report header and shows no toolbar items.
 */
using Lightning.MAUI.UI.Components;
using Microsoft.Maui.Controls;

namespace Lightning.MAUI.UI.Pages.Hover;

public partial class HoverPage : BaseClaimDetailsPage
{
    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ContentsReport;

    public HoverPage()
    {
        InitializeComponent();

        // Clearing after InitializeComponent also removes toolbar items added by the XAML or the
        // base page.
        ToolbarItems.Clear();
    }
}
