/*
 * Code-behind for a compiled XAML page whose constructor loads the markup and logs any load
 * failure instead of throwing it.
 */
using Lightning.MAUI.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.UI.Pages.Security;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AccountPage : BasePage
{
    public AccountPage()
    {
        // Because the exception is swallowed, construction still succeeds, but the page may lack
        // some or all of its XAML elements.
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            Logger.LogException("ClaimDetailsPage", "Exception", ex, ".ctor");
        }
    }
}
