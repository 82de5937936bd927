/*
 * Builds the page from its XAML markup, then leaves its toolbar empty.
 */
using Lightning.MAUI.Core.Infrastructure;
using Microsoft.Maui.Controls;

namespace Lightning.MAUI.UI.Pages.ActivityLog
{
    public partial class ActivityLogPage : BaseClaimDetailsPage
	{
		public ActivityLogPage()
		{
			InitializeComponent();
            // Runs after the base constructor and InitializeComponent, so any toolbar items either
            // added are removed.
            ToolbarItems.Clear();
		}
	}
}
