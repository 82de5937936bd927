/*
 * Base for security pages that blanks the back-button title and clears the view model's inline
 * error when an entry gains focus.
 */
using Lightning.MAUI.Core.ViewModels.Security;

namespace Lightning.MAUI.UI.Pages.Security;

public abstract class BaseSecurityPage : BaseSubmittablePage
{
    protected BaseSecurityPage()
    {
        NavigationPage.SetBackButtonTitle(this, string.Empty);
    }

    /// <summary>
    /// BindingContext must be a BaseSecurityPageViewModel, or this cast throws.
    /// </summary>
    protected void OnEntryFocused(object? sender, FocusEventArgs e)
    {
        ((BaseSecurityPageViewModel)BindingContext).InlineError = string.Empty;
    }
}
