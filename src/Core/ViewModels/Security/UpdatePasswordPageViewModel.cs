/*
 * Runs the change-password form, both as the first-password step of login and as an ordinary
 * password change. The flag passed to Prepare picks the title and info text and hides the
 * current-password action icon in the login flow. Field rules come from validator attributes that
 * write their errors to inline error properties, and three commands flip the masking flags of the
 * password fields. OnSubmitAsync sends the current and new password to the auth service. On
 * success it shows a confirmation and goes to the map route; otherwise it puts the service's
 * message under the new password field.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;

namespace Lightning.MAUI.Core.ViewModels.Security;

public class UpdatePasswordPageViewModel: BaseSecurityPageViewModel<bool>
{
    /// <summary>
    /// False until Prepare runs, so the ordinary-change texts apply until then.
    /// </summary>
    private bool _LoginFlow;
    private string _CurrentPassword = string.Empty;
    private string _NewPassword = string.Empty;
    private string _NewPasswordInlineError = string.Empty;
    private string _ConfirmPassword = string.Empty;
    private bool _hideCurrentPassword = true;
    private bool _hideNewPassword = true;
    private bool _hideConfirmPassword = true;

    public ICommand ShowHideCurrentPasswordCommand { get; set; }
    public ICommand ShowHideNewPasswordCommand { get; set; }
    public ICommand ShowHideConfirmPasswordCommand { get; }

    public UpdatePasswordPageViewModel()
    {
        ShowHideCurrentPasswordCommand = new RelayCommand(ShowHideCurrentPassword);
        ShowHideNewPasswordCommand = new RelayCommand(ShowHideNewPassword);
        ShowHideConfirmPasswordCommand = new RelayCommand(ShowHideConfirmPassword);
    }

    public override string PageName => _LoginFlow
        ? AppResources.UpdateFirstPasswordPageTitle
        : AppResources.UpdatePasswordPageTitle;

    /// <summary>
    /// In the login flow the user's name is formatted into the first-password message; a null user
    /// passes null to string.Format.
    /// </summary>
    public string InfoMessage =>
        _LoginFlow ? $"{string.Format(AppResources.UpdateFirstPasswordInfoMessage, UserService.User?.Name)}" :
            $"{AppResources.UpdatePasswordInfoMessage}";

    public bool ShowCurrentPasswordActionIcon => !_LoginFlow;

    /// <summary>
    /// Order puts the required check at 0 and the method check at 1; the second attribute names
    /// ValidateCurrentPassword by string, so renaming that method breaks the check.
    /// </summary>
    [RequiredValidator(Message = "CurrentPasswordRequired", OutputProperty = "InlineError", Order = 0)]
    [FunctionValidator("ValidateCurrentPassword", Message = "CurrentPasswordInvalid", OutputProperty = "InlineError", Order = 1)]
    public string CurrentPassword
    {
        get => _CurrentPassword;
        set => SetProperty(ref _CurrentPassword, value);
    }

    /// <summary>
    /// Rules in order: required, then the pattern, then equality with ConfirmPassword, all
    /// reporting through NewPasswordInlineError. The pattern asks for at least one digit, one
    /// lowercase letter, one uppercase letter and one symbol from the listed set, within a run of
    /// eight or more allowed characters. ConfirmPassword has no validator of its own.
    /// </summary>
    [RequiredValidator(Message = "NewPasswordRequired", OutputProperty = "NewPasswordInlineError", Order = 0)]
    [RegularExpressionValidator(Pattern = "(?=.*[0-9])(?=.*[~!@#$%^&*()_+={}[|\\/\\\\:;\"<>,.?'\\]-])(?=.*[a-z])(?=.*[A-Z])[0-9a-zA-Z~!@#$%^&*()_+={}[|\\/\\\\:;\"<>,.?'\\]-]{8,}", Message = "NewPasswordInvalid", OutputProperty = "NewPasswordInlineError", Order = 1)]
    [PropertyEqualValidator(Message = "PasswordsNotMatch", OutputProperty = "NewPasswordInlineError", PropertyName = "ConfirmPassword", Order = 2)]
    public string NewPassword
    {
        get => _NewPassword;
        set => SetProperty(ref _NewPassword, value);
    }

    public string NewPasswordInlineError
    {
        get => _NewPasswordInlineError;
        set => SetProperty(ref _NewPasswordInlineError, value);
    }
    
    public string ConfirmPassword
    {
        get => _ConfirmPassword;
        set => SetProperty(ref _ConfirmPassword, value);
    }
    
    public bool HideCurrentPassword
    {
        get => _hideCurrentPassword;
        set => SetProperty(ref _hideCurrentPassword, value);
    }
    
    public bool HideNewPassword
    {
        get => _hideNewPassword;
        set => SetProperty(ref _hideNewPassword, value);
    }
    
    public bool HideConfirmPassword
    {
        get => _hideConfirmPassword;
        set => SetProperty(ref _hideConfirmPassword, value);
    }
    
    /// <summary>
    /// The page hands the flag on after it has bound, so the texts that read _LoginFlow are raised
    /// again.
    /// </summary>
    public override void Prepare(bool parameter)
    {
        _LoginFlow = parameter;
        OnPropertyChanged(nameof(PageTitle));
        OnPropertyChanged(nameof(InfoMessage));
        OnPropertyChanged(nameof(ShowCurrentPasswordActionIcon));
    }

    public bool ValidateCurrentPassword()
    {
        return AuthService.ValidateCurrentPassword(CurrentPassword);
    }

    private void ShowHideCurrentPassword()
    {
        HideCurrentPassword = !HideCurrentPassword;
    }

    private void ShowHideNewPassword()
    {
        HideNewPassword = !HideNewPassword;
    }

    private void ShowHideConfirmPassword()
    {
        HideConfirmPassword = !HideConfirmPassword;
    }

    protected override async Task OnSubmitAsync()
    {
        try
        {
            // Logout is blocked while the request runs, and the finally block turns it back on for
            // every path.
            CanLogout = false;
            
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.UpdatePasswordAsync(CurrentPassword, NewPassword);

            await DialogService.HideLoadingAsync();
            CanLogout = true;

            // Only Success leaves the page; any other status keeps the user here with the message
            // shown inline.
            if (result.Status == Shared.Enums.ServiceResultStatus.Success)
            {
                await MainThread.InvokeOnMainThreadAsync(async () => {
                    // The alert is shown on the first window's page from the main thread, and
                    // navigation to the map waits until the alert is dismissed.
                    await Microsoft.Maui.Controls.Application.Current.Windows[0].Page.DisplayAlert(string.Empty,
                    AppResources.PasswordUpdated,
                    AppResources.Ok);
                });
                await NavigationService.GoToAsync(Routes.Map);
                return;
            }

            NewPasswordInlineError = result.Message;
        }
        catch (Exception ex)
        {
            // The loader is hidden here as well, since the exception can come before the
            // HideLoadingAsync call above.
            await DialogService.HideLoadingAsync();
            SendException(ex);
            await AlertException();
        }
        finally
        {
            CanLogout = true;
        }
    }
}
