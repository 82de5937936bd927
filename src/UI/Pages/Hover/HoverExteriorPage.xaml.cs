using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.ViewModels.Hover;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.Infrastructure;
using Lightning.MAUI.UI.Pages.Details;
using Lightning.MAUI.UI.Views.Details;

namespace Lightning.MAUI.UI.Pages.Hover;

/// <summary>
/// Lists the hover exterior report items. Tapping an item runs its command.
/// </summary>
public partial class HoverExteriorPage : BaseClaimDetailsPage
{
    public HoverExteriorPage()
    {
        InitializeComponent();
        // The page shows no toolbar items, so any items the base page or markup added are removed
        // after the markup has loaded.
        ToolbarItems.Clear();
    }

    /// <summary>
    /// The header uses the contents report configuration.
    /// </summary>
    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ContentsReport;
}
