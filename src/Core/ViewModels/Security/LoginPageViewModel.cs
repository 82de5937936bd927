/*
 * Runs the login screen. It holds the entered email and password and, each time the view appears,
 * runs a version check and then an optional biometric sign-in. On submit it either reuses a local
 * cooldown verdict or asks the auth service to log in online or offline, depending on
 * connectivity. The returned user and device statuses send the user to the map, terms, auth-code
 * or password page, or go to HandleStatus, which resets and then sets the lock and cooldown flags,
 * the top message and the countdown text. IsCooldownPeriod reads that cooldown flag on the next
 * attempt, so a user still cooling down gets an answer without a service call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Enums;

namespace Lightning.MAUI.Core.ViewModels.Security;

public partial class LoginPageViewModel : BaseBioSecurityPageViewModel
{
    #region PROPERTIES
    public override string PageName => AppResources.LoginPageTitle;

    /// <summary>
    /// Set only by HandleStatus when a lock date still has seconds left. IsCooldownPeriod checks it
    /// before any login attempt.
    /// </summary>
    [ObservableProperty]
    private bool userHasCooldown;

    [ObservableProperty]
    private bool userSoftLocked;

    [ObservableProperty]
    private bool userHardLocked;

    #endregion

    #region BINDINGS

    private bool _showEnviornment;
    private string _email;
    /// <summary>
    /// Both fields share one validator writing to InlineError, so the error clears only once both
    /// are filled.
    /// </summary>
    [FunctionValidator(nameof(EmailAndPasswordRequired), OutputProperty = nameof(InlineError), Order = 0)]
    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    private string _password;
    [FunctionValidator(nameof(EmailAndPasswordRequired), OutputProperty = nameof(InlineError), Order = 0)]
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    /// <summary>
    /// Returns an empty string, meaning valid, while checks are suppressed or when both fields hold
    /// non-whitespace text. Otherwise it returns the required-fields message.
    /// </summary>
    public string EmailAndPasswordRequired()
    {
        if (_shouldDisableValidationChecks || (!string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password)))
            return string.Empty;
        
        return AppResources.EmailPasswordRequired;
    }

    /// <summary>
    /// Also serves as CanSubmit. It starts true, and ViewAppearedAsync and HandleStatus set it to
    /// true again.
    /// </summary>
    private bool _LoginEnabled = true;
    public bool LoginEnabled
    {
        get => _LoginEnabled;
        set => SetProperty(ref _LoginEnabled, value);
    }

    public bool ShowEnvironment
    {
        get => _showEnviornment;
        set => SetProperty(ref _showEnviornment, value);
    }

    public string HDEmailButtonTitle
    {
        get => AppResources.EmailTitle + " helpdesk@support.example";
    }

    public string HDPhoneButtonTitle
    {
        get => AppResources.CallTitle + " 555-010-0199";
    }

    public string CustomerServiceUrl
    {
        get => "https://servicedesk.example/support?id=sc_cat_item&sys_id=00000000000000000000000000000000";
    }

    public string EnvironmentText
    {
        get => $"({_appSettingsService.AppSettings.Environment.ToStringValue()} Environment)";
    }

    /// <summary>
    /// Placeholder text that stays until HandleStatus computes a real countdown.
    /// </summary>
    private string _cooldownTimeValue = "*** Cooldown Time ***";
    public string CooldownTimeValue
    {
        get => _cooldownTimeValue;
        set => SetProperty(ref _cooldownTimeValue, value);
    }

    private string _cooldownTimeText = "*** Cooldown Text ***";
    public string CooldownTimeText
    {
        get => _cooldownTimeText;
        set => SetProperty(ref _cooldownTimeText, value);
    }

    #endregion

    #region COMMANDS

    /// <summary>
    /// Commands are built on first access and then reused, so bindings always see the same
    /// instance.
    /// </summary>
    private RelayCommand _forgotPasswordCommand;
    public RelayCommand ForgotPasswordCommand
        => _forgotPasswordCommand ??= new RelayCommand(ForgotPassword);

    private AsyncRelayCommand _openHelpDeskPanelCommand;
    public AsyncRelayCommand OpenHelpDeskPanelCommand
        => _openHelpDeskPanelCommand ??= new AsyncRelayCommand(async () => await OpenHelpDeskPanel());

    private AsyncRelayCommand _termsAndConditionsCommand;
    public AsyncRelayCommand TermsAndConditionsCommand
        => _termsAndConditionsCommand ??= new AsyncRelayCommand(async () => await OpenTermsAndConditions());

    private AsyncRelayCommand _privacyPolicyCommand;
    public AsyncRelayCommand PrivacyPolicyCommand
        => _privacyPolicyCommand ??= new AsyncRelayCommand(async () => await OpenPrivacyPolicy());

    #endregion

    #region FIELDS
    private readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Stops HandleBiometrics from starting a second prompt while one is still awaiting validation
    /// or authentication.
    /// </summary>
    private bool _isBiometricsInProgress = false;
    /// <summary>
    /// Together with _userDeclinedUpdate, keeps the update prompt from showing again. The decline
    /// flag is cleared only in ViewDisappearing.
    /// </summary>
    private bool _verifyBuildInProgress = false;
    private bool _userDeclinedUpdate = false;
    /// <summary>
    /// Raised around code-driven changes to Email and Password so the validator does not flag an
    /// empty field the user never touched.
    /// </summary>
    private bool _shouldDisableValidationChecks = false;
    #endregion

    #region CONSTRUCOR

    public LoginPageViewModel(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
    }
    #endregion

    #region LIFECYCLE EVENTS

    public override async Task Initialize()
    {
        await base.Initialize();

        // Suppression wraps the prefill, so an empty remembered username does not show the
        // required-fields error on first display. When there is no remembered username, the
        // current value is kept.
        _shouldDisableValidationChecks = true;
        Email = AuthService.LastUsername ?? _email;
        _shouldDisableValidationChecks = false;

        // Every non-production environment shows the environment label built from EnvironmentText.
        if (_appSettingsService.AppSettings.Environment != EnvironmentEnum.Prod)
        {
            ShowEnvironment = true;
        }

    }

    protected override bool InitCanLogout() => false;

    /// <summary>
    /// The order matters: the version prompt runs before login is re-enabled, and biometric login
    /// is tried last, after any update dialog.
    /// </summary>
    public override async Task ViewAppearedAsync()
    {
        await base.ViewAppearedAsync();
        using var log_ = _Log.LogInOut();
        await VerifyAppVersionAsync();
        LoginEnabled = true;
        await HandleBiometrics();
    }

    private async Task VerifyAppVersionAsync()
    {
        // Runs on the main thread because it shows dialogs. The loading indicator is shown before
        // the guard, so the finally block must hide it even on the early return.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            using var log_ = _Log.LogInOut();

            await DialogService.ShowLoadingAsync();

            try
            {
                // Once the user picks Later, the check is skipped until the view disappears.
                if (_verifyBuildInProgress || _userDeclinedUpdate)
                    return;

                // Set before the prompt so a second call that overlaps this one returns without
                // showing a second dialog.
                _verifyBuildInProgress = true;

                if (AppSettingsService.IsUpdateAvailable)
                {
                    await DialogService.ConfirmAsync(AppResources.NewApplicationVersionAvailable, string.Empty, AppResources.Update,
                    () =>
                    {
                        _Log.LogDebug(this.GetType().Name, "User is attempting to update", AppSettingsService.LogLevel);

                        OpenApplicationDownloadPage();
                    },
                    AppResources.Later,
                    () =>
                    {
                        // Records the refusal, so later appearances of this view skip the prompt
                        // until ViewDisappearing clears the flag.
                        _userDeclinedUpdate = true;

                        var message =
                            $"User declined to update to latest build. " +
                            $"Platform: {_appSettingsService.AppSettings.Platform}, " +
                            $"BuildNumber: {_appSettingsService.AppSettings.BuildNumber}, " +
                            $"MinimumBuildVersion: {_appSettingsService.CoreApplicationSettings.MinimumBuildVersion}, " +
                            $"LatestBuildVersion: {_appSettingsService.CoreApplicationSettings.LatestBuildVersion}, " +
                            $"ApplicationDownloadUrl: {_appSettingsService.CoreApplicationSettings.ApplicationDownloadUrl}, " +
                            $"UsePlayStore: {_appSettingsService.AppSettings.UsePlayStore}, " +
                            $"PlayStoreUrl: {_appSettingsService.AppSettings.PlayStoreUrl}";

                        _Log.LogInfo("User declined to update to latest build", message);
                    });
                }

                // Reached after the confirm dialog returns or when no update exists, which opens
                // the check again for the next appearance.
                _verifyBuildInProgress = false;

            }
            finally
            {
                await DialogService.HideLoadingAsync();
            }
        });
    }

    private void OpenApplicationDownloadPage()
    {
        var appLauncherService = ServiceProvider.GetService<IAppLauncherService>();
        // The launch task is not awaited, and the launcher is resolved at call time, so nothing
        // happens when no launcher is registered.
        appLauncherService?.OpenUrl(AppSettingsService.CoreApplicationSettings.ApplicationDownloadUrl).ConfigureAwait(false);
    }


    /// <summary>
    /// Clears the password and the decline flag, with validation suppressed, so a return to this
    /// page starts with an empty password and asks about updates again.
    /// </summary>
    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        _shouldDisableValidationChecks = true;
        Password = null;
        _userDeclinedUpdate = false;
        _shouldDisableValidationChecks = false;
    }

    public override bool CanSubmit => LoginEnabled;
    #endregion

    private void ForgotPassword()
        => NavigationService.GoToAsync("ForgotPasswordPage", true);

    protected override Task OnSubmitAsync() => Login(false);

    /// <summary>
    /// Shared by manual submit (false) and biometric login (true). The flag is passed through to
    /// the auth service.
    /// </summary>
    private async Task Login(bool isBiometricLogin)
    {
        using var log_ = _Log.LogInOut();

        try
        {
            // A non-null result here means a cooldown is still running. That result replaces the
            // service call and always has Error status, so it falls into the failure branch below.
            var result = IsCooldownPeriod();
            if (result == null)
            {
                await DialogService.ShowLoadingAsync();

                // Connectivity picks the online or the offline login. Both return a (user status,
                // device status) payload.
                var loginResult = AppService.Connected
                    ? await AuthService.LoginAsync(Email, Password, isBiometricLogin)
                    : await AuthService.LoginOfflineAsync(Email, Password, isBiometricLogin);

                result = loginResult;
            }

            var userStatus = result.Payload.Item1;
            var deviceStatus = result.Payload.Item2;

            // Offline counts as success here, so an offline login still goes through the status
            // routing below.
            if ((result.Status != ServiceResultStatus.Success) && (result.Status != ServiceResultStatus.Offline))
            {
                var refreshAlertBar = HandleStatus(userStatus, deviceStatus);
                // A generic credentials message, matched without regard to case, or an empty
                // message, is replaced by the localized wrong-email-or-password text. Any other
                // service message is shown as is.
                InlineError = "Invalid credentials.".Equals(result.Message, StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrEmpty(result.Message) 
                    ? AppResources.EmailPasswordsWrong 
                    : result.Message;
                // HandleStatus returns true only when no lock or cooldown message took over the
                // top bar.
                if (refreshAlertBar) RefreshAlertBar();
            }
            else if ((userStatus == UserStatus.Active) && (deviceStatus == DeviceStatus.Active))
            {
                // Only a user and device that are both active go straight to the map. The user
                // record is refreshed first so the next page sees current data.
                await UserService.RefreshUserAsync(Email, Connected);
                await NavigationService.GoToAsync(Routes.Map, true);
            }
            else if (userStatus == UserStatus.AcceptTermsAndConditions)
            {
                await UserService.RefreshUserAsync(Email, Connected);
                // The terms page in login flow (the flag under "bool"); accepting goes on to the
                // auth-code page.
                await NavigationService.GoToAsync("TermsAndConditionsPage", true, new Dictionary<string, object>() { { "bool", true } });
            }
            else if (   (deviceStatus == DeviceStatus.New) || 
                        (deviceStatus == DeviceStatus.RenewAuthCode) ||
                        (userStatus == UserStatus.New))
            {
                // A new device, a renewed auth code or a new user each need the auth-code step
                // before the map.
                await UserService.RefreshUserAsync(Email, Connected);
                await NavigationService.GoToAsync("AuthCodePage", true);
            }
            else if ((userStatus == UserStatus.ForgotPassword) || (userStatus == UserStatus.ResetPassword))
            {
                await UserService.RefreshUserAsync(Email, Connected);
                await NavigationService.GoToAsync("UpdatePasswordPage", true, new Dictionary<string, object>() { { "bool", true } });
            }
            else
            {
                // Any other status combination only updates the lock flags and messages, and the
                // user stays on this page.
                HandleStatus(userStatus, deviceStatus);
            }
        }
        catch (Exception ex)
        {
            // The indicator is hidden here so the alert does not appear under it. The finally
            // block hides it again.
            await DialogService.HideLoadingAsync();
            SendException(ex, nameof(Login));
            await AlertException();
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }

    }

    /// <summary>
    /// Clears the in-progress flag on both exits, so the biometric path can be tried again on the
    /// next appearance.
    /// </summary>
    private async Task ReadBiometricCredsAndLogin()
    {
        using var log_ = _Log.LogInOut();

        _isBiometricsInProgress = true;

        var isValid = await BiometricService.ValidateBiometricLoginFlow();
        if (!isValid)
        {
            _isBiometricsInProgress = false;
            return;
        }

        // Login(true) runs only after biometric authentication succeeds, and that login still goes
        // through the cooldown check.
        var success = await AuthenticateWithBiometricsAsync();
        _isBiometricsInProgress = false;

        if (success)
            await Login(true);
    }

    private async Task OpenHelpDeskPanel()
    {
        string[] buttons =
        {
            HDEmailButtonTitle,
            HDPhoneButtonTitle,
            AppResources.Cancel
        };

        // The sheet passes back the text of the chosen button. Cancel matches neither title, so it
        // does nothing.
        await DialogService.ShowActionSheet(null, null, null, null, buttonName =>
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (buttonName == HDEmailButtonTitle)
                    await EmailHelpDesk();
                else if (buttonName == HDPhoneButtonTitle)
                    await CallHelpDesk();
            });

        }, buttons);
    }

    /// <summary>
    /// When the device cannot compose email, the user sees a not-supported alert instead of an
    /// exception.
    /// </summary>
    private Task EmailHelpDesk()
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var message = new EmailMessage
                {
                    To = new List<string> { "helpdesk@support.example" },
                };

                await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await DialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
            }
        });
    }

    private Task CallHelpDesk()
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                // Formatting is stripped from the number before it goes to the dialer.
                PhoneDialer.Open(PhoneNumberHelper.StripPhoneNumberFormatting("555-010-0199"));
            }
            catch (FeatureNotSupportedException)
            {
                await DialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
            }
        });
    }

    /// <summary>
    /// Does nothing when no launcher service is registered.
    /// </summary>
    private async Task OpenTermsAndConditions()
    {
        var appLauncherService = ServiceProvider.GetService<IAppLauncherService>();
        if (appLauncherService != null)
        {
            await appLauncherService.OpenUrl("https://www.company.example/terms-conditions");
        }
    }

    private async Task OpenPrivacyPolicy()
    {
        var appLauncherService = ServiceProvider.GetService<IAppLauncherService>();
        if (appLauncherService != null)
        {
            await appLauncherService.OpenUrl("https://www.company.example/global-privacy-policy");
        }
    }

    /// <summary>
    /// Returns null to mean the login may proceed. It returns an Error result with the user and
    /// device statuses when a cooldown is known to be active.
    /// </summary>
    private ServiceResult<(UserStatus userStatus, DeviceStatus deviceStatus)> IsCooldownPeriod()
    {
        if (!UserHasCooldown)
            return null;

        // When no stored status exists for the email, it returns Error with Unknown statuses, so
        // Login reports a failure instead of calling the service.
        if (!AuthService.TryGetUserStatus(Email, out var userStatus, out var deviceStatus))
        {
            return new ServiceResult<(UserStatus userStatus, DeviceStatus deviceStatus)>((UserStatus.Unknown, DeviceStatus.Unknown))
            {
                Status = ServiceResultStatus.Error
            };
        }

        // Re-evaluates the stored status, which resets UserHasCooldown and sets it again only if
        // time still remains. An expired cooldown therefore lets this attempt through.
        HandleStatus(userStatus, deviceStatus);

        if (!UserHasCooldown)
            return null;

        return new ServiceResult<(UserStatus userStatus, DeviceStatus deviceStatus)>((userStatus, deviceStatus))
        {
            Status = ServiceResultStatus.Error
        };
    }

    /// <summary>
    /// Each call first resets the login and lock flags, so they reflect only this status pair. The
    /// return value tells the caller whether the alert bar should be refreshed.
    /// </summary>
    private bool HandleStatus(UserStatus userStatus, DeviceStatus deviceStatus)
    {
        var refreshAlertBar = true;
        LoginEnabled = true;
        UserHasCooldown = false;
        UserSoftLocked = false;
        UserHardLocked = false;

        switch (userStatus)
        {
            // Unknown user status leaves every flag cleared and suppresses the alert bar refresh.
            case UserStatus.Unknown:
                refreshAlertBar = false;
                break;

            case UserStatus.Deactivated:
            case UserStatus.SoftLocked:
            case UserStatus.HardLocked:
                {
                    refreshAlertBar = false;
                    // Deactivated and HardLocked both count as a hard lock. Only SoftLocked sets
                    // the soft flag.
                    UserSoftLocked = (userStatus == UserStatus.SoftLocked);
                    UserHardLocked = (userStatus == UserStatus.Deactivated) || (userStatus == UserStatus.HardLocked);
                    TopInfoMessageType = LockHelper.UserStatusLockInfoMessage(userStatus);

                    // A hard lock, whether on the user or the device, wipes the stored data for
                    // this email.
                    if (UserHardLocked)
                    {
                        AuthService.WipeDataForUser(Email);
                    }

                    break;
                }

            default:
                {
                    // The device lock is checked only when the user status falls to the default
                    // branch, so a locked user status takes priority over it.
                    if ((deviceStatus == DeviceStatus.SoftLocked) || (deviceStatus == DeviceStatus.HardLocked))
                    {
                        refreshAlertBar = false;
                        UserSoftLocked = (deviceStatus == DeviceStatus.SoftLocked);
                        UserHardLocked = (deviceStatus == DeviceStatus.HardLocked);
                        TopInfoMessageType = LockHelper.DeviceStatusLockInfoMessage(deviceStatus);

                        if (UserHardLocked)
                        {
                            AuthService.WipeDataForUser(Email);
                        }

                        break;
                    }


                    TopInfoMessageType = LockHelper.UserStatusLockInfoMessage(userStatus);

                    // Stored lock parameters drive the threshold message and the cooldown. Without
                    // them, the generic user-status message stays and the method returns true.
                    if (AuthService.TryGetLockParamsForUser(Email, out var failedAttempts, out var lastLockDate, out var lastNotifyDate, out var softLockNumber))
                    {
                        // For a user below the Locked status, the message reflects how many
                        // attempts failed.
                        if (userStatus != UserStatus.Locked)
                        {
                            TopInfoMessageType = LockHelper.LockThresholdInfoMessage(failedAttempts);
                        }

                        // A cooldown is considered only when the user is Locked or the first
                        // failed-attempts threshold has been reached.
                        if ((userStatus == UserStatus.Locked) || LockHelper.IsLoginTriesThresholdMetFirstSet(failedAttempts))
                        {
                            if (LockHelper.IsCooldownState(lastLockDate, out var secondsRemaining))
                            {
                                // Zero seconds left means the cooldown has ended, so
                                // UserHasCooldown stays false.
                                if (secondsRemaining != 0)
                                {
                                    // Integer division gives whole minutes. For example, 150
                                    // seconds gives 2 and the plural text, 60 gives 1 and the
                                    // singular, and 45 gives 0 and the less-than-a-minute text.
                                    var min = secondsRemaining / 60;
                                    if (0 < min)
                                    {
                                        CooldownTimeValue = $"{min}";
                                        CooldownTimeText = $" {((min == 1) ? AppResources.CooldownMinute : AppResources.CooldownMinutes)}";
                                    }
                                    else
                                    {
                                        CooldownTimeValue = $"{AppResources.CooldownLessThanMinute}";
                                        CooldownTimeText = $"{AppResources.CooldownMinute}";
                                    }

                                    UserHasCooldown = true;
                                }
                            }

                            // Inside this threshold branch the alert bar is never refreshed,
                            // whether or not a cooldown is still running.
                            refreshAlertBar = false;
                        }
                    }

                    break;
                }
        }

        return refreshAlertBar;
    }

    /// <summary>
    /// Reached on every appearance. It skips when biometrics are off or already running, and reads
    /// stored credentials only after a user session starts for the current email.
    /// </summary>
    private async Task HandleBiometrics()
    {
        using var log_ = _Log.LogInOut();

        if (!BiometricService.BiometricEnabled ||
            _isBiometricsInProgress)
            return;

        if (AuthService.TryInitUserSession(Email, out var errorMessage))
        {
           await ReadBiometricCredsAndLogin();
        }
    }
}
