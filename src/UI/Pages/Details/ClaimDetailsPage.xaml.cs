/*
 * Loads the claim details page's XAML layout and records any construction exception through Sentry
 * instead of throwing.
 */
using Lightning.MAUI.Core.ViewModels.Details;

namespace Lightning.MAUI.UI.Pages.Details;

public partial class ClaimDetailsPage : BaseClaimDetailsPage
{
    public ClaimDetailsPage()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so the page is still created, possibly without its
            // controls.
            Sentry.RecordException(ex, "Claim Details Page - Constructor");
        }
    }
}
