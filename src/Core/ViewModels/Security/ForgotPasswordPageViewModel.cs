/*
 * Runs the forgot-password page as two steps: the first submit sends a reset request for the
 * validated email, and the second submit returns to the previous page. It also offers commands
 * that open an email to the help desk or dial its number. Each runs on the main thread and shows
 * an alert when the device lacks the feature. As a result page, it inherits a completion source
 * that is cancelled if the view closes before it is settled.
 */
using Lightning.MAUI.Core.Shared.Enums;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Lightning.MAUI.Core.ViewModels.Security;

public class ForgotPasswordPageViewModel : BaseSecurityPageViewModelResult<bool>
{
    #region Fields

    string _email = string.Empty;
    bool _isStepTwo;
    
    RelayCommand _helpDeskEmailCommand;
    public RelayCommand EmailHelpDeskCommand => _helpDeskEmailCommand ?? (_helpDeskEmailCommand = new RelayCommand(EmailHelpDesk));

    RelayCommand _helpDeskPhoneCommand;
    public RelayCommand PhoneHelpDeskCommand => _helpDeskPhoneCommand ?? (_helpDeskPhoneCommand = new RelayCommand(CallHelpDesk));

    #endregion

    #region Properties
    public override string PageName => AppResources.ForgotPasswordPageTitle;

    [RequiredValidator(Message = "EmailRequired", OutputProperty = nameof(InlineError), Order = 0)]
    [RegularExpressionValidator(Pattern = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$", Message = "EmailInvalid", OutputProperty = nameof(InlineError), Order = 1)]
    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }
    /// <summary>
    /// Used to manage wich step of the flow the user is in
    /// </summary>
    public bool IsStepTwo
    {
        get => _isStepTwo;
        set => SetProperty(ref _isStepTwo, value);
    }
    #endregion
    
    #region Methods

    /// <summary>
    /// Cancelable to go back.
    /// </summary>
    /// <returns></returns>
    protected override bool InitCanLogout() => false;
    protected override async Task OnSubmitAsync()
    {
        if (IsStepTwo)
        {
            await NavigationService.GoBackAsync();
            return;
        }
        // The step flips before the request, so the page moves to step two even if sending fails
        // or throws.
        IsStepTwo = true;
        try
        {
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.ForgotPasswordAsync(Email);

            await DialogService.HideLoadingAsync();
            if (result.Status != ServiceResultStatus.Success)
            {
                // A failed result shows a generic alert rather than the service message.
                await DialogService.AlertAsync(AppResources.EmailErrorText, AppResources.Error, AppResources.Ok);
            }
        }
        catch (Exception ex)
        {
            await DialogService.HideLoadingAsync();
            SendException(ex, nameof(OnSubmitAsync));
            await AlertException(string.Format(AppResources.SendingEmailText, AppResources.Failed));
        }
    }

    private void EmailHelpDesk()
    {
        // The dispatch is not awaited, so the command returns at once;
        // FeatureNotSupportedException is caught inside the main-thread callback.
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var message = new EmailMessage() { To = new List<string>() { "support@helpdesk.example" } };
                await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await DialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
            }
        });
    }

    private void CallHelpDesk()
    {
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                // The number's formatting is stripped before the number is handed to the dialer.
                PhoneDialer.Open(PhoneNumberHelper.StripPhoneNumberFormatting("555-010-0100"));
            }
            catch (FeatureNotSupportedException)
            {
                await DialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
            }
        });
    }

    #endregion
}
