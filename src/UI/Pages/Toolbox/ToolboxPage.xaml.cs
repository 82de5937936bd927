/*
 * Builds the toolbox page from XAML, then empties its toolbar.
 */
using Lightning.MAUI.Core.ViewModels.Toolbox;
using Microsoft.Maui.Graphics;

namespace Lightning.MAUI.UI.Pages.Toolbox;

public partial class ToolboxPage : BaseClaimDetailsPage
{
    public ToolboxPage()
    {
        InitializeComponent();
        // Runs last, so items from XAML or the base constructor are removed too.
        ToolbarItems.Clear();
    }
}
