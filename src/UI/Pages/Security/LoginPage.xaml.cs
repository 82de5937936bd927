/*
 * Code-behind for the login page: while the page is shown, focusing the email or password entry
 * clears the view model's inline error.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.ViewModels.Security;

namespace Lightning.MAUI.UI.Pages.Security;

public partial class LoginPage : BasePage
{
	public LoginPage()
	{
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            // Errors from InitializeComponent are logged and not rethrown, so construction still
            // completes.
            Logger!.LogException("Exception", ex);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _EmailEntryView.OnEntryFocused += OnEntryFocused;
        _PasswordEntryView.OnEntryFocused += OnEntryFocused;
    }

    protected override void OnDisappearing()
    {
        // Removing the handlers here matches OnAppearing, so showing the page again doesn't attach
        // duplicate handlers.
        _EmailEntryView.OnEntryFocused -= OnEntryFocused;
        _PasswordEntryView.OnEntryFocused -= OnEntryFocused;
        base.OnDisappearing();
    }

    protected void OnEntryFocused(object? sender, FocusEventArgs e)
    {
        // The cast throws if BindingContext is not a BaseSecurityPageViewModel.
        var vm = (BaseSecurityPageViewModel)BindingContext;
        vm.InlineError = string.Empty;
    }

}
