/*
 * Shows the terms text, which loads in the background when the view appears, and a single button
 * whose meaning comes from the navigation parameter: true makes it Accept and false makes it
 * Decline. Accepting records the acceptance through the auth service and then opens the auth-code
 * page whatever the result. Declining records the refusal, logs out, resets biometrics and returns
 * to the splash route. Each path hides the loading indicator and reports exceptions.
 */
using Lightning.MAUI.Core.Shared.Enums;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.Core.Extensions;

namespace Lightning.MAUI.Core.ViewModels.Security;

public partial class TermsAndConditionsPageViewModel : BaseBioSecurityPageViewModel<bool>
{
    #region PROPERTIES
    public override string PageName => AppResources.TermsAndConditionsPageTitle;
    #endregion

    #region BINDINGS

    string _Text = string.Empty;
    public string Text
    {
        get => _Text;
        set => SetProperty(ref _Text, value);
    }

    string _ButtonText = string.Empty;
    public string ButtonText
    {
        get => _ButtonText;
        set => SetProperty(ref _ButtonText, value);
    }

    private bool _LoginFlow;
    public bool LoginFlow
    {
        get => _LoginFlow;
        // The button label follows this flag, so OnSubmitAsync and the label always agree on
        // accept or decline.
        set
        {
            SetProperty(ref _LoginFlow, value);
            ButtonText = value ? AppResources.AcceptButton : AppResources.DeclineButton;
        }
    }


    #endregion

    #region CONSTRUCTOR
    public TermsAndConditionsPageViewModel()
    {
    }
    #endregion

    #region LIFECYCLE EVENTS
    /// <summary>
    /// The navigation parameter chooses between accept mode (true) and decline mode (false).
    /// </summary>
    public override void Prepare(bool parameter)
    {
        base.Prepare();
        LoginFlow = parameter;
    }

    public override void ViewAppeared()
    {
        base.ViewAppeared();
        SetText();
    }
    #endregion

    private void SetText()
    {
        // Runs as a fire-and-forget task, so the page appears at once. Failures are reported from
        // the task itself, because nothing awaits it.
        _ = Task.Run(async () =>
        {
            try
            {
                var termsAndConditions = await AuthService.GetTermsAndConditionsTextAsync();
                // An empty payload leaves Text null.
                Text = termsAndConditions.Payload?.Text;
            }
            catch (Exception ex)
            {
                SendException(ex, nameof(SetText));
                await AlertException();
            }
        });
    }

    /// <summary>
    /// One submit command serves both modes. LoginFlow picks which service call runs.
    /// </summary>
    protected override async Task OnSubmitAsync()
    {
        if (LoginFlow)
        {
            await Accept();
        }
        else
        {
            await Decline();
        }
    }

    private async Task Accept()
    {
        try
        {
            // Logout is blocked while the session is updated: the device is not verified yet, and
            // the auth-code page comes next.
            CanLogout = false;
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.AcceptTermsAndConditionsAsync();

            await DialogService.HideLoadingAsync();
            // Logout is allowed again whatever the status, and the catch block restores it as
            // well.
            CanLogout = true;

            // Both outcomes open the auth-code page. Only an exception keeps the user here.
            if (result.Status == ServiceResultStatus.Success)
            {
                await NavigationService.GoToAsync("AuthCodePage", true);
            }
            else
            {
                await NavigationService.GoToAsync("AuthCodePage", true);
            }

        }
        catch (Exception ex)
        {
            await DialogService.HideLoadingAsync();
            CanLogout = true;
            SendException(ex, nameof(Accept));
            await AlertException();
        }
    }

    private async Task Decline()
    {
        try
        {
            await DialogService.ShowLoadingAsync();

            var result = await AuthService.DeclineTermsAndConditionsAsync();

            await DialogService.HideLoadingAsync();

            // Both outcomes log out without keeping the session, reset biometric settings and go
            // back to the splash route.
            if (result.Status == ServiceResultStatus.Success)
            {
                await AuthService.LogoutAsync(false);
                await BiometricService.ResetAsync();
                await NavigationService.GoBackAsync("//SplashPage");
            }
            else
            {
                await AuthService.LogoutAsync(false);
                await BiometricService.ResetAsync();
                await NavigationService.GoBackAsync("//SplashPage");
            }

        }
        catch (Exception ex)
        {
            await DialogService.HideLoadingAsync();
            SendException(ex, nameof(Decline));
            await AlertException();
        }
    }
}
