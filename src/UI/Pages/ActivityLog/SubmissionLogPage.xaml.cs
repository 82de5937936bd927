
/*
 * Page built from its XAML layout on the claim details base, showing no toolbar items.
 */
namespace Lightning.MAUI.UI.Pages.ActivityLog;

public partial class SubmissionLogPage : BaseClaimDetailsPage
{
    #region Constructor
    public SubmissionLogPage()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so toolbar items defined in the markup are cleared too.
        ToolbarItems.Clear();
	}
    #endregion
}
