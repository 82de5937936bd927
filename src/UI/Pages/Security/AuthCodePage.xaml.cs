/*
 * Page code-behind whose constructor only builds the layout declared in its XAML markup.
 */
namespace Lightning.MAUI.UI.Pages.Security;

public partial class AuthCodePage : BasePage
{
	public AuthCodePage()
	{
        InitializeComponent();
	}
}
