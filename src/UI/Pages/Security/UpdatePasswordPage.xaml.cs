/*
 * Clears inline validation errors on a password-change page as the user focuses its entries, and
 * passes a navigation flag to the view model. Focus handlers are attached in OnAppearing and
 * detached in OnDisappearing, so the page holds no subscriptions while hidden.
 */
using Lightning.MAUI.Core.ViewModels.Security;
using Lightning.MAUI.UI.Views.Login;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.UI.Pages.Security;

[QueryProperty(nameof(LoginFlow), "bool")]
public partial class UpdatePasswordPage : BasePage
{
    public UpdatePasswordPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The login-flow flag the caller passes under "bool", handed to the view model's Prepare.
    /// </summary>
    public bool LoginFlow
    {
        // BindingContext must already be an UpdatePasswordPageViewModel when navigation sets this,
        // or the cast fails.
        set => ((UpdatePasswordPageViewModel)BindingContext).Prepare(value);
    }

    void OnNewPasswordEntryFocused(object sender, FocusEventArgs e)
    {
        ((UpdatePasswordPageViewModel)BindingContext).NewPasswordInlineError = string.Empty;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _CurrentPasswordEntryView.OnEntryFocused += OnEntryFocused;
        _NewPasswordEntryView.OnEntryFocused += OnNewPasswordEntryFocused;
        // The new and confirm entries share one handler, so focusing either clears the
        // new-password error.
        _ConfirmPasswordEntryView.OnEntryFocused += OnNewPasswordEntryFocused;
    }

    protected override void OnDisappearing()
    {
        _ConfirmPasswordEntryView.OnEntryFocused -= OnNewPasswordEntryFocused;
        _NewPasswordEntryView.OnEntryFocused -= OnNewPasswordEntryFocused;
        _CurrentPasswordEntryView.OnEntryFocused -= OnEntryFocused;

        base.OnDisappearing();
    }

    /// <summary>
    /// Clears the current-password error through the base view model type, which exposes
    /// InlineError.
    /// </summary>
    protected void OnEntryFocused(object sender, FocusEventArgs e)
    {
        ((BaseSecurityPageViewModel)BindingContext).InlineError = string.Empty;
    }
}
