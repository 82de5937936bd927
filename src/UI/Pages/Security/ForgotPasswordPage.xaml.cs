/*
 * Wires the forgot-password page to its view model, forwarding appear and disappear events and
 * clearing the inline error when the email entry gains focus.
 */
using Lightning.MAUI.Core.ViewModels.Security;

namespace Lightning.MAUI.UI.Pages.Security;

public partial class ForgotPasswordPage : BasePage
{
    ForgotPasswordPageViewModel _viewModel;
    public ForgotPasswordPage()
    {
        InitializeComponent();
        // If BindingContext is null after InitializeComponent, _viewModel stays null, which the
        // null-conditional calls below tolerate.
        _viewModel = (ForgotPasswordPageViewModel)BindingContext;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _EmailEntryView.OnEntryFocused += OnEntryFocused;

        _viewModel?.ViewAppearing();
    }

    protected override void OnDisappearing()
    {
        // Unsubscribing here pairs with the subscription in OnAppearing, so repeated appearances
        // never attach the handler twice.
        _EmailEntryView.OnEntryFocused -= OnEntryFocused;
        base.OnDisappearing();
        _viewModel?.ViewDisappearing();
    }

    protected void OnEntryFocused(object sender, FocusEventArgs e)
    {
        _viewModel.InlineError = string.Empty;
    }
}
