namespace Lightning.MAUI.UI.Pages.Security;

public partial class TermsAndConditionsPage : BasePage
{
   public TermsAndConditionsPage()
   {
      // Builds the XAML layout; without it the terms editor and button never exist.
      InitializeComponent();
   }
}
