/*
 * Works out whether the device can do biometric sign-in, records what the user has said about
 * using it, shows the platform prompt, and steers the user through the consent and enrollment
 * dialogs. UpdateStatus reads the hardware and enrollment state from the fingerprint service and
 * loads the user's stored answers from Preferences. It runs once at construction, again on each
 * return to the foreground, and after ResetAsync. The Validate flows read those flags, ask through
 * PromptToUseBiometric or PromptToSetupBiometric (whose setters write the answers back to
 * Preferences), and may open device settings. Authenticate waits out background periods and turns
 * the platform outcome into a BiometricResult with a readable message.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Biometric;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services
{
    /// <summary>
    /// Also serves as IResettable: ResetAsync clears every stored answer, signs the user out and
    /// reloads status.
    /// </summary>
    public class BiometricService : IBiometricService, IResettable
    {
        private readonly IAppService _AppService;
        private readonly IFingerprintService _FingerprintService;
        private readonly IDialogService _DialogService;
        private readonly IAuthenticationService _AuthenticationService;
        private readonly ILogger<BiometricService> _Log;
        /// <summary>
        /// Filled by BiometricStatusFromResult and copied into BiometricResult.Message; cleared at
        /// the start of each UpdateStatus.
        /// </summary>
        private string _errorReason;
        /// <summary>
        /// Backing fields for properties whose setters also write a Preferences key of the same
        /// name; UpdateStatus assigns these fields directly so loading does not write the values
        /// back.
        /// </summary>
        private bool _userAskedForBiometricLogin = false;
        private bool _userAskedForBiometricSetup = false;
        private bool _biometricEnabled = false;
        private bool _userDecisionForBiometricLogin = false;
        private bool _userDecisionForBiometricSetup = false;
        /// <summary>
        /// Set and cleared by the lifecycle handlers; Authenticate polls it before and after
        /// showing the prompt.
        /// </summary>
        private bool _appInBackground = false;
        /// <summary>
        /// Replaced on each Authenticate call so CancelAuthentication only affects the prompt
        /// currently shown.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True while UpdateStatus runs; the foreground handler skips starting another refresh
        /// while it is set.
        /// </summary>
        private bool _updatingStatus = false;

        #region Constructors

        public BiometricService(IAppService appservice, IDialogService dialogService, ILogger<BiometricService> logProvider, IAuthenticationService authenticationService)
        {
            _Log = logProvider;

            _AppService = appservice;
            _DialogService = dialogService;
            _AuthenticationService = authenticationService;

            // Taken from the app-wide container rather than the constructor; if nothing is
            // registered the field stays null.
            var fingerService = App.ServiceProvider.GetService<IFingerprintService>();
            if (fingerService != null)
            {
                _FingerprintService = fingerService;
            }

            // These events drive _appInBackground and the status refresh on returning to the
            // foreground.
            _AppService.DidEnterBackground += AppService_DidEnterBackground;
            _AppService.DidEnterForeground += AppService_DidEnterForeground;

            // Started without awaiting, so the hardware flags and stored answers read false until
            // this first refresh finishes.
            _ = UpdateStatus();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Shows the platform prompt and maps its outcome to a BiometricStatus plus message. If the
        /// app is in the background, it waits before prompting. If the app went to the background
        /// while the prompt was up, it prompts again once the app is back. On an exception the
        /// returned result keeps its default values.
        /// </summary>
        public async Task<BiometricResult> Authenticate()
        {
            using var _ = _Log.LogInOut();

            AuthenticatingInProgress = true;
            string message = string.Format(AppResources.BiometricUserPromptForAccess, FeatureName);
            AuthenticationRequestConfiguration config = new(AppResources.BiometricAndroidDialogTitle, message);
            var t = new TaskCompletionSource<BiometricResult>();
            var result = new BiometricResult();

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                FingerprintAuthenticationResult res;

                // Example: the user switches apps mid-prompt, AuthenticateAsync returns,
                // _appInBackground is still true, so the loop polls every 10 ms until foreground
                // and then prompts again.
                do
                {
                    while (_appInBackground)
                    {
                        await Task.Delay(10); // micro delay to recheck background status
                    }

                    res = await _FingerprintService.AuthenticateAsync(config, _cancellationTokenSource.Token);
                }
                while (_appInBackground);

                result.Result = BiometricStatusFromResult(res);
                result.Message = _errorReason;
            }
            catch (Exception ex)
            {
                _Log.LogDebugException("BiometricService", "Authenticate Exception", ex);
            }
            finally
            {
                // AuthenticatingInProgress turns false here as well, which keeps
                // CancelAuthentication from touching the disposed source afterwards.
                _cancellationTokenSource.Dispose();
                AuthenticatingInProgress = false;

                // The result is handed over through a TaskCompletionSource completed on the main
                // thread, so the awaiting caller only receives it after the main thread runs this
                // callback.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    t.SetResult(result);
                });
            }

            BiometricResult bResult = await t.Task;
            return bResult;
        }

        /// <summary>
        /// Cancels the current authentication by service
        /// No action if not failed
        /// Once cancelled, we need to request the new authentication for the next validation of the user
        /// </summary>
        public void CancelAuthentication()
        {
            using var _ = _Log.LogInOut();

            // Acts only while a prompt is running; clearing the flag first means a second call
            // does nothing.
            if (AuthenticatingInProgress && _cancellationTokenSource != null)
            {
                try
                {
                    AuthenticatingInProgress = false;
                    _cancellationTokenSource.Cancel();
                }
                catch (Exception ex)
                {
                    _Log.LogDebugException("BiometricService", "Cancel Authentication silent exception", ex);
                }
            }
        }

        /// <summary>
        /// Returns true only when hardware exists and biometrics are enrolled and none of the
        /// questions stopped the flow. Example first run with nothing enrolled: the user accepts
        /// use, then picks Settings in the setup prompt; settings open and the call returns false.
        /// On the next call UserMustFinishBiometricSetup is true, so the setup prompt comes back
        /// until enrollment is seen. The method itself only ever sets BiometricEnabled to false.
        /// </summary>
        public async Task<bool> ValidateBiometricLoginFlow()
        {
            using var _ = _Log.LogInOut();

            if (!HasBiometricHardware)
            {
                await _DialogService.AlertAsync(AppResources.BiometricUnavailableOnDevice,
                    AppResources.Error, AppResources.Ok);
                _Log.LogWarning(AppResources.BiometricUnavailableOnDevice);

                return false;
            }

            // When BiometricEnabled is already true, the consent and setup questions are skipped
            // and only the enrollment checks below apply.
            if (!BiometricEnabled) // Check user asked biometric usage
            {
                if (!UserAskedForBiometricLogin)
                {
                    // Show dialog to user and ask to use biometric
                    var isUseBiometric = await PromptToUseBiometric();

                    if (!isUseBiometric)
                    {
                        _Log.LogDebug("User declined biometric usage");
                        BiometricEnabled = false;
                        return false;
                    }
                }

                // A stored "asked and declined" answer makes the flow return quietly instead of
                // asking again.
                if (UserAskedForBiometricLogin && !UserDecisionForBiometricLogin)
                {
                    _Log.LogDebug("Don't bother user with biometric login questions any more");
                    return false;
                }

                // Asks about setup once; both answers end this call with false, because enrollment
                // can only be finished outside the app.
                if (!HasBiometricEnrolled && !UserAskedForBiometricSetup)
                {
                    // Show dialog to user and ask to setup biometric
                    var isEnableBiometric = await PromptToSetupBiometric();

                    if (isEnableBiometric)
                    {
                        OpenPrivacySettings();
                        return false;
                    }
                    else
                    {
                        _Log.LogDebug("User declined biometric setup so we don't use it");
                        return false;
                    }
                }

                // Choosing Cancel in the setup prompt stores asked true with decision false, so
                // later calls stop here.
                if (UserAskedForBiometricSetup && !UserDecisionForBiometricSetup)
                {
                    _Log.LogDebug("Don't bother user with biometric setup questions any more");
                    return false;
                }
            }

            // Additional check for whether user need to configure biometric
            if (UserMustFinishBiometricSetup)
            {
                // Show dialog to user and ask to reconfigured biometric
                var isBiometricSettings = await PromptToSetupBiometric();

                // Reached when the user earlier chose Settings but nothing is enrolled yet; the
                // question repeats on every call until enrollment is present.
                if (isBiometricSettings)
                {
                    OpenPrivacySettings();
                    return false;
                }
                else
                {
                    _Log.LogDebug("User declined biometric setup so we don't use it");
                    return false;
                }
            }

            if (!HasBiometricEnrolled)
            {
                _Log.LogDebug("Biometrics not enrolled");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same consent and enrollment path as ValidateBiometricEnableFlow, but without the alert
        /// on missing hardware. It returns true only when hardware and enrollment are both present.
        /// </summary>
        public async Task<bool> ValidateBiometricFirstTimeSetupFlow()
        {
            using var _ = _Log.LogInOut();

            if (!HasBiometricHardware)
            {
                _Log.LogWarning("No biometric hardware found");
                return false;
            }

            // Any earlier answer skips the consent question, whatever the stored decision was.
            if (!UserAskedForBiometricLogin)
            {
                var isUseBiometric = await PromptToUseBiometric();
                if (!isUseBiometric)
                {
                    return false;
                }
            }

            if (!HasBiometricEnrolled)
            {
                var isBiometricSettings = await PromptToSetupBiometric();

                if (isBiometricSettings)
                {
                    OpenPrivacySettings();
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Like ValidateBiometricFirstTimeSetupFlow, but tells the user through an alert when the
        /// device has no biometric hardware.
        /// </summary>
        public async Task<bool> ValidateBiometricEnableFlow()
        {
            using var _ = _Log.LogInOut();

            if (!HasBiometricHardware)
            {
                _Log.LogWarning("No biometric hardware found");

                await _DialogService.AlertAsync(AppResources.BiometricUnavailableOnDevice,
                    AppResources.Error, AppResources.Ok);

                return false;
            }

            if (!UserAskedForBiometricLogin)
            {
                var isUseBiometric = await PromptToUseBiometric();
                if (!isUseBiometric)
                {
                    return false;
                }
            }

            if (!HasBiometricEnrolled)
            {
                var isBiometricSettings = await PromptToSetupBiometric();

                if (isBiometricSettings)
                {
                    OpenPrivacySettings();
                    return false;
                }
                else
                {
                    //There will never be a return of true if the system doesn't have biometrics set-up
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Shows a confirm dialog and completes with the button chosen; the dialog callbacks set
        /// the result source, and the method awaits that instead of the dialog call alone.
        /// </summary>
        public async Task<bool> PromptToUseBiometric()
        {
            using var _ = _Log.LogInOut();

            var tsc = new TaskCompletionSource<bool>();

            var message = string.Format(AppResources.BiometricUserPromptForUsing, FeatureName);

            await _DialogService.ConfirmAsync(message, null, AppResources.Ok, () =>
            {
                _Log.LogDebug("User accepted to use biometrics");
                UserAskedForBiometricLogin = true;
                UserDecisionForBiometricLogin = true;
                tsc.SetResult(true);
            }, AppResources.Cancel, () =>
            {
                _Log.LogDebug("User declined to use biometrics");
                // Declining clears the asked flag too, so the consent question can be shown again
                // on a later flow.
                UserAskedForBiometricLogin = false;
                UserDecisionForBiometricLogin = false;
                tsc.SetResult(false);
            });

            bool res = await tsc.Task;
            return res;
        }

        /// <summary>
        /// Asks the user to open device settings to enroll biometrics; Settings yields true and
        /// Cancel false.
        /// </summary>
        public async Task<bool> PromptToSetupBiometric()
        {
            using var _ = _Log.LogInOut();

            TaskCompletionSource<bool> tsc = new TaskCompletionSource<bool>();

            string message = string.Format(AppResources.BiometricUserPromptDoesntSetup, FeatureName);

            await _DialogService.ConfirmAsync(message, null, AppResources.SettingsButton, () =>
            {
                _Log.LogDebug("User accepted to enable biometrics");
                UserAskedForBiometricSetup = true;
                UserDecisionForBiometricSetup = true;
                tsc.SetResult(true);

            }, AppResources.Cancel, () =>
            {
                _Log.LogDebug("User declined to enable biometrics");
                // Unlike the consent prompt, declining still marks the question as asked, which
                // stops ValidateBiometricLoginFlow from asking again.
                UserAskedForBiometricSetup = true;
                UserDecisionForBiometricSetup = false;
                tsc.SetResult(false);
            });

            bool res = await tsc.Task.ConfigureAwait(true);
            return res;
        }

        public async Task ResetAsync()
        {
            using var _ = _Log.LogInOut();

            // Removes the five stored answers; reading them afterwards falls back to false.
            Preferences.Remove("UserAskedForBiometricLogin");
            Preferences.Remove("UserAskedForBiometricSetup");
            Preferences.Remove("UserDecisionForBiometricLogin");
            Preferences.Remove("UserDecisionForBiometricSetup");
            Preferences.Remove("BiometricEnabled");

            await _AuthenticationService.LogoutAsync(false);

            // Reloads hardware state and pulls the now-default answers into the fields so memory
            // matches Preferences.
            await UpdateStatus();
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Detaches the lifecycle handlers attached in the constructor.
        /// </summary>
        ~BiometricService()
        {
            _AppService.DidEnterForeground -= AppService_DidEnterForeground;
            _AppService.DidEnterBackground -= AppService_DidEnterBackground;
        }


        /// <summary>
        /// Set by UpdateStatus; false when the availability status is NoImplementation, NoApi or
        /// NoSensor.
        /// </summary>
        public bool HasBiometricHardware { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has biometric enrolled.
        /// </summary>
        public bool HasBiometricEnrolled { get; private set; }

        public bool HasTouchID { get; private set; }

        public bool HasFaceID { get; private set; }

        /// <summary>
        /// Face takes precedence over Touch; both come from one authentication type, so at most one
        /// is true.
        /// </summary>
        public BiometricType BiometricType
        {
            get
            {
                return (!HasFaceID) ? ((!HasTouchID) ? BiometricType.None : BiometricType.TouchId) : BiometricType.FaceId;
            }
        }

        /// <summary>
        /// Name inserted into the prompt texts: on Android always the generic biometry label,
        /// elsewhere Face ID, Touch ID or unknown based on the detected type.
        /// </summary>
        public string FeatureName
        {
            get
            {
                return (DeviceInfo.Platform == DevicePlatform.Android) ? AppResources.BiometricTypeBiometry : ((!HasFaceID) ? ((!HasTouchID) ? AppResources.BiometricTypeUnknown : AppResources.BiometricTypeTouchid) : AppResources.BiometricTypeFaceid);

            }
        }

        /// <summary>
        /// Setter stores the value in Preferences as well as in memory, so the answer survives
        /// restarts.
        /// </summary>
        public bool UserAskedForBiometricLogin
        {
            get => _userAskedForBiometricLogin;
            set
            {
                _userAskedForBiometricLogin = value;
                Preferences.Set("UserAskedForBiometricLogin", value);
            }
        }

        public bool UserAskedForBiometricSetup
        {
            get => _userAskedForBiometricSetup;
            set
            {
                _userAskedForBiometricSetup = value;
                Preferences.Set("UserAskedForBiometricSetup", value);
            }
        }

        /// <summary>
        /// True after the user chose Settings in the setup prompt while enrollment is still
        /// missing.
        /// </summary>
        public bool UserMustFinishBiometricSetup
        {
            get => UserAskedForBiometricSetup && UserDecisionForBiometricSetup && !HasBiometricEnrolled;
        }

        public bool BiometricEnabled
        {
            get => _biometricEnabled;
            set
            {
                _biometricEnabled = value;
                Preferences.Set("BiometricEnabled", value);
            }
        }

        /// <summary>
        /// True from the start of Authenticate until its finally block runs.
        /// </summary>
        public bool AuthenticatingInProgress { get; private set; }


        /// <summary>
        /// Private answers to the consent and setup questions, persisted the same way as the public
        /// flags.
        /// </summary>
        bool UserDecisionForBiometricLogin
        {
            get => _userDecisionForBiometricLogin;
            set
            {
                _userDecisionForBiometricLogin = value;
                Preferences.Set("UserDecisionForBiometricLogin", value);
            }
        }

        bool UserDecisionForBiometricSetup
        {
            get => _userDecisionForBiometricSetup;
            set
            {
                _userDecisionForBiometricSetup = value;
                Preferences.Set("UserDecisionForBiometricSetup", value);
            }
        }


        /// <summary>
        /// Posts to the main thread; if no launcher service is registered, nothing opens.
        /// </summary>
        private void OpenPrivacySettings()
        {
            using var _ = _Log.LogInOut();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                var service = App.ServiceProvider.GetService<IAppLauncherService>();
                if (service != null)
                {
                    service.OpenDeviceSettings();
                }
            });
        }

        /// <summary>
        /// Refreshes device capability and stored answers. Flags are reset to false first, then
        /// recomputed from the fingerprint service.
        /// </summary>
        private async Task UpdateStatus()
        {
            using var _ = _Log.LogInOut();

            _updatingStatus = true;

            HasBiometricHardware = false;
            HasBiometricEnrolled = false;
            HasTouchID = false;
            HasFaceID = false;
            _errorReason = null;

            var status = _FingerprintService.GetAvailability(false);
            HasBiometricHardware = status != FingerprintAvailability.NoImplementation &&
                status != FingerprintAvailability.NoApi && status != FingerprintAvailability.NoSensor;
            // Only NoFingerprint counts as not enrolled; for example NoSensor gives hardware false
            // but enrolled true.
            HasBiometricEnrolled = status != FingerprintAvailability.NoFingerprint;
            AuthenticationType biometricType = _FingerprintService.GetAuthenticationType();
            HasTouchID = biometricType == AuthenticationType.Fingerprint;
            HasFaceID = biometricType == AuthenticationType.Face;

            _userAskedForBiometricLogin = Preferences.Get("UserAskedForBiometricLogin", false);
            _userAskedForBiometricSetup = Preferences.Get("UserAskedForBiometricSetup", false);
            _userDecisionForBiometricLogin = Preferences.Get("UserDecisionForBiometricLogin", false);
            _userDecisionForBiometricSetup = Preferences.Get("UserDecisionForBiometricSetup", false);
            _biometricEnabled = Preferences.Get("BiometricEnabled", false);

            // A stored enabled flag that the device can no longer honour triggers ResetAsync. Its
            // own UpdateStatus call reads BiometricEnabled as false after the key is removed, so
            // it does not reset again.
            if (_biometricEnabled && !(HasBiometricHardware && HasBiometricEnrolled))
            {
                await ResetAsync();
            }

            _updatingStatus = false;
        }

        /// <summary>
        /// Maps the platform status to BiometricStatus and sets _errorReason; an unlisted status
        /// stays kBiometricNone.
        /// </summary>
        private BiometricStatus BiometricStatusFromResult(FingerprintAuthenticationResult result)
        {
            BiometricStatus biometricStatus = BiometricStatus.kBiometricNone;
            switch (result.Status)
            {
                case FingerprintAuthenticationResultStatus.Succeeded:
                    biometricStatus = BiometricStatus.kBiometricSuccess;
                    _errorReason = null;
                    break;

                case FingerprintAuthenticationResultStatus.FallbackRequested:
                    biometricStatus = BiometricStatus.kBiometricFallbackRequested;
                    _errorReason = "Alternate authenticate method was requested.";
                    break;

                case FingerprintAuthenticationResultStatus.Failed:
                    {
                        // A generic Failed status is split by the platform message text: "Cancel"
                        // counts as user cancellation and "Too many attempts" as lockout.
                        if (result.ErrorMessage.Contains("Cancel"))
                        {
                            biometricStatus = BiometricStatus.kBiometricCancelled;
                            _errorReason = "Biometry evaluation cancelled by user";
                        }
                        else if (result.ErrorMessage.Contains("Too many attempts"))
                        {
                            biometricStatus = BiometricStatus.kBiometricLockout;
                            _errorReason = string.Format(AppResources.BiometricErrorTooManyAttempts, FeatureName);
                        }
                        else
                        {
                            biometricStatus = BiometricStatus.kBiometricFailed;
                            _errorReason = "Biometry evaluation failed";
                        }

                        break;
                    }

                case FingerprintAuthenticationResultStatus.Canceled:
                    biometricStatus = BiometricStatus.kBiometricCancelled;
                    _errorReason = "Biometry evaluation cancelled by user";
                    break;

                case FingerprintAuthenticationResultStatus.TooManyAttempts:
                    biometricStatus = BiometricStatus.kBiometricLockout;
                    _errorReason = string.Format(AppResources.BiometricErrorTooManyAttempts, FeatureName);
                    break;

                case FingerprintAuthenticationResultStatus.NotAvailable:
                    biometricStatus = BiometricStatus.kBiometricNotAvailable;
                    _errorReason = "No biometry hardware available";
                    break;

                case FingerprintAuthenticationResultStatus.Denied:
                    biometricStatus = BiometricStatus.kBiometricDenied;
                    _errorReason = "User has denied the usage of the biometric authentication.";
                    break;

                case FingerprintAuthenticationResultStatus.Unknown:
                case FingerprintAuthenticationResultStatus.UnknownError:
                    biometricStatus = BiometricStatus.kBiometricUnknowError;
                    _errorReason = "An unknown, platform specific error occurred.";
                    break;

                case FingerprintAuthenticationResultStatus.SystemCanceled:
                    biometricStatus = BiometricStatus.kBiometricSystemCanceled;
                    _errorReason = null;
                    break;
            }

            // Appends the platform message after a blank line to any non-empty reason; Succeeded
            // and SystemCanceled clear the reason, so their message stays empty.
            if (!string.IsNullOrEmpty(_errorReason))
            {
                _errorReason = _errorReason + "\n\n" + result.ErrorMessage;
                _Log.LogDebug(_errorReason);
            }

            return biometricStatus;
        }

        /// <summary>
        /// Clears the background flag, which releases Authenticate's wait loop. Starts a refresh on
        /// the thread pool so enrollment changes made in settings are picked up.
        /// </summary>
        private void AppService_DidEnterForeground(object sender, EventArgs e)
        {
            using var _ = _Log.LogInOut();

            _appInBackground = false;

            if (!_updatingStatus)
            {
                Task.Run(async () =>
                {
                    await UpdateStatus();
                });
            }
        }

        /// <summary>
        /// Marks the app as in the background so Authenticate waits and reprompts.
        /// </summary>
        private void AppService_DidEnterBackground(object sender, EventArgs e)
        {
            using var _ = _Log.LogInOut();

            _appInBackground = true;
        }

        #endregion
    }
}
