using Lightning.MAUI.Core.ViewModels.Security;

namespace Lightning.MAUI.UI.Pages.Security;

[QueryProperty(nameof(LoginFlow), "bool")]
public partial class TermsAndConditionsPage : BasePage
{
   public TermsAndConditionsPage()
   {
      // Builds the XAML layout; without it the terms editor and button never exist.
      InitializeComponent();
   }

   /// <summary>
   /// The login-flow flag the caller passes under "bool", handed to the view model's Prepare.
   /// </summary>
   public bool LoginFlow
   {
      set => ((TermsAndConditionsPageViewModel)BindingContext).Prepare(value);
   }
}
