/*
 * Adds biometric sign-in support to the security view models. It exposes the device's biometric
 * capability and an IsBiometricEnabled switch that reads and writes through IBiometricService.
 * Turning the switch on runs either a first-time or a repeat enable prompt, followed by a real
 * biometric authentication; turning it off resets the service. AuthenticateWithBiometricsAsync
 * uses the returned status to decide whether to alert the user and reset, then stores the outcome
 * as BiometricEnabled and raises a change for the switch.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.ViewModels.Security;

public abstract class BaseBioSecurityPageViewModel : BaseSecurityPageViewModel
{
    /// <summary>
    /// These services are resolved from ServiceProvider on every read rather than stored in fields.
    /// </summary>
    protected IBiometricService BiometricService => ServiceProviderServiceExtensions.GetService<IBiometricService>(ServiceProvider);
    protected IAppSettingsService AppSettingsService => ServiceProviderServiceExtensions.GetService<IAppSettingsService>(ServiceProvider);
    protected IAppLauncherService AppLauncherService => ServiceProviderServiceExtensions.GetService<IAppLauncherService>(ServiceProvider);

    public bool HasBiometricHardware => BiometricService.HasBiometricHardware;

    public BiometricType BiometricType => BiometricService.BiometricType;

    public bool IsBiometricEnabled
    {
        // The getter reads the service directly, so the switch reflects the stored state, not the
        // value the binding last wrote.
        get => BiometricService.BiometricEnabled;
        set
        {
            // Only a real change starts the toggle. The toggle is not awaited, and the switch
            // refreshes from the property change the toggle raises when it finishes.
            if (value != BiometricService.BiometricEnabled)
            {
                ToggleBiometricAsync().ConfigureAwait(false);
            }
        }
    }

    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        // Raising these on disappearing makes bindings re-read the biometric state from the
        // service.
        OnPropertyChangedUpdateSubmitStatus(nameof(HasBiometricHardware));
        OnPropertyChangedUpdateSubmitStatus(nameof(BiometricType));
        OnPropertyChangedUpdateSubmitStatus(nameof(IsBiometricEnabled));
    }

    private async Task ToggleBiometricAsync()
    {
        using var _ = _Log.LogInOut();
        try
        {
            await DialogService.ShowLoadingAsync();

            if (BiometricService.BiometricEnabled)
            {
                // Disabling needs no authentication; the service is simply reset.
                await BiometricService.ResetAsync();
            }
            else
            {
                // If user hasn't manually enabled or ignored biometrics before, show initial dialog
                if (!BiometricService.UserAskedForBiometricSetup)
                {
                    if (await BiometricService.ValidateBiometricFirstTimeSetupFlow())
                    {
                        await AuthenticateWithBiometricsAsync();
                    }
                }
                else //show enable biometric dialog
                {
                    if (await BiometricService.ValidateBiometricEnableFlow())
                    {
                        await AuthenticateWithBiometricsAsync();
                    }
                }
            }

            // Raised after both branches so that an enable flow the user declines snaps the switch
            // back to the service's value.
            await OnPropertyChangedUpdateSubmitStatusAsync(nameof(IsBiometricEnabled));
        }
        catch (Exception e)
        {
            // Errors are only logged; the finally block still hides the overlay.
            _Log.LogError(e, "Encountered an error when attempting to toggle biometrics");
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }
    }

    protected async Task<bool> AuthenticateWithBiometricsAsync()
    {
        using var _ = _Log.LogInOut();

        var result = await BiometricService.Authenticate();

        var authenticatedWithBiometrics = result.Result == BiometricStatus.kBiometricSuccess;

        if (!authenticatedWithBiometrics)
        {
            var shouldDisplayDialog = true;
            var shouldResetBiometrics = true;
            // Traced outcomes: Cancelled shows the alert and resets. Lockout and NotAvailable
            // reset without an alert. UnknowError cancels the pending authentication, alerts and
            // resets. SystemCanceled does neither. Any other failure status alerts and resets.
            switch (result.Result)
            {
                case BiometricStatus.kBiometricCancelled:
                case BiometricStatus.kBiometricLockout:
                case BiometricStatus.kBiometricNotAvailable:
                case BiometricStatus.kBiometricUnknowError:
                    if (result.Result == BiometricStatus.kBiometricUnknowError)
                    {
                        BiometricService.CancelAuthentication();
                    }
                    else if (result.Result is not BiometricStatus.kBiometricFailed and not BiometricStatus.kBiometricCancelled)
                    {
                        shouldDisplayDialog = false;
                    }
                    break;
                case BiometricStatus.kBiometricSystemCanceled:
                    shouldDisplayDialog = false;
                    shouldResetBiometrics = false;
                    break;
            }

            if (shouldDisplayDialog)
            {
                await DialogService.AlertAsync(result.Message, AppResources.Error, AppResources.Ok);
            }
            if (shouldResetBiometrics)
            {
                await BiometricService.ResetAsync();
            }
        }
        // Success enables biometrics, and every failure stores false, whatever the reset decision
        // above.
        BiometricService.BiometricEnabled = authenticatedWithBiometrics;
        await OnPropertyChangedUpdateSubmitStatusAsync(nameof(IsBiometricEnabled));

        return authenticatedWithBiometrics;
    }
}

public abstract class BaseBioSecurityPageViewModel<TParameter> : BaseBioSecurityPageViewModel
{
    public abstract void Prepare(TParameter parameter);
}
