/*
 * Handles the authentication-code step of sign-in: it submits the entered code through AuthService
 * and routes by the returned user status, or it asks for a fresh code. Both actions disable logout
 * and show a loading overlay while the request runs. Both report failures through InlineError,
 * which the RequiredValidator on AuthCode also writes to.
 */
using Lightning.MAUI.Core.Shared.Enums;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Security;

public class AuthCodePageViewModel : BaseSecurityPageViewModel
{
    #region Fields
    string _AuthCode;
    AsyncRelayCommand _RequestAuthCodeCommand;
    #endregion

    #region Properties
    public override string PageName => AppResources.AuthCodePageTitle;

    [RequiredValidator(Message = "AuthCodeRequired", OutputProperty = nameof(InlineError), Order = 0)]
    public string AuthCode 
    { 
        get => _AuthCode;
        set => SetProperty(ref _AuthCode, value);
    }
    #endregion

    #region Methods

    public AsyncRelayCommand RequestNewAuthCodeCommand => _RequestAuthCodeCommand ?? (_RequestAuthCodeCommand = new AsyncRelayCommand(RequestNewAuthCode));

    protected override async Task OnSubmitAsync()
    {
        try
        {
            // Logout is blocked while the code is being checked; the finally block restores it on
            // every path, including exceptions.
            CanLogout = false;
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.SendAuthCodeAsync(AuthCode);

            await DialogService.HideLoadingAsync();
            CanLogout = true;

            if (result.Status == ServiceResultStatus.Success)
            {
                // Only an Active user goes to the map; any other status is sent to set a new
                // password first, in login flow (the flag under "bool", as Login passes it).
                if (result.Payload.Item1 == Shared.Enums.UserStatus.Active)
                {
                    await NavigationService.GoToAsync("//MapPage", true);
                }
                else
                {
                    await NavigationService.GoToAsync("UpdatePasswordPage", true, new Dictionary<string, object>() { { "bool", true } });
                }
            }
            else
            {
                // A non-success result shows the service message inline and leaves the user on
                // this page to retry.
                InlineError = result.Message;
            }
        }
        catch (Exception ex)
        {
            // The overlay is hidden here too, because the exception may be thrown before the hide
            // call in the try block runs.
            await DialogService.HideLoadingAsync();
            SendException(ex, nameof(OnSubmitAsync));
            await AlertException(string.Format(AppResources.SendingAuthenticationCode, AppResources.Failed));
        }
        finally
        {
            CanLogout = true;
        }
    }

    private async Task RequestNewAuthCode()
    {
        try
        {
            CanLogout = false;
            // Clears any earlier error so a stale message is not shown alongside the new request's
            // outcome.
            ClearInlineErrors();
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.RequestAuthCodeAsync();

            if (result.Status != ServiceResultStatus.Success)
            {
                InlineError = result.Message;
            }
        }
        catch (Exception e)
        {
            // An exception here is only reported through SendException; no inline message or alert
            // is shown.
            SendException(e, nameof(RequestNewAuthCode));
        }
        finally
        {
            // Hiding the overlay in finally covers success, failure and exceptions alike.
            await DialogService.HideLoadingAsync();
            CanLogout = true;
        }
    }
    #endregion
}
