/*
 * Code-behind for a details page that builds its XAML-declared layout on construction.
 */
namespace Lightning.MAUI.UI.Pages.Details
{
	public partial class PolicyDetailsPage : global::Lightning.MAUI.UI.Pages.BaseClaimDetailsPage
	{
		public PolicyDetailsPage()
		{
			// Creates the XAML-declared controls; named elements stay unset until this runs.
			InitializeComponent();
		}
	}
}
