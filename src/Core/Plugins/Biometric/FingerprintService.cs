/*
 * Reports whether the device can do biometric sign-in and runs one BiometricPrompt, mapping
 * AndroidX codes onto the app's availability and result enums. GetAvailability is the only place
 * BiometricManager is asked, and IsAvailable and GetAuthenticationType read its answer.
 * AuthenticateAsync first checks availability. It then shows the prompt on the current activity
 * and awaits a TaskCompletionSource held by PromptCallback. Either the callback or the
 * cancellation token completes that source, whichever comes first, because both use TrySetResult.
 */
using AndroidX.Biometric;

namespace Lightning.MAUI.Core.Plugins.Biometric
{
    /// <summary>
    /// Biometric sign-in through AndroidX BiometricManager and BiometricPrompt.
    /// </summary>
    public class FingerprintService : IFingerprintService
    {
        public FingerprintAvailability GetAvailability(bool allowAlternativeAuthentication = false)
        {
            // BiometricWeak is always asked for; allowAlternativeAuthentication adds
            // DeviceCredential so that a PIN, pattern or password also counts, while false ORs in
            // 0 and leaves BiometricWeak alone.
            var authenticators = BiometricManager.Authenticators.BiometricWeak
                                 | (allowAlternativeAuthentication ? BiometricManager.Authenticators.DeviceCredential : 0);
            // Missing and unavailable hardware both give NoSensor; any code not listed gives
            // Unknown.
            return BiometricManager.From(Android.App.Application.Context).CanAuthenticate(authenticators) switch
            {
                BiometricManager.BiometricSuccess => FingerprintAvailability.Available,
                BiometricManager.BiometricErrorNoneEnrolled => FingerprintAvailability.NoFingerprint,
                BiometricManager.BiometricErrorNoHardware => FingerprintAvailability.NoSensor,
                BiometricManager.BiometricErrorHwUnavailable => FingerprintAvailability.NoSensor,
                _ => FingerprintAvailability.Unknown
            };
        }

        public bool IsAvailable(bool allowAlternativeAuthentication = false)
            => GetAvailability(allowAlternativeAuthentication) == FingerprintAvailability.Available;

        /// <summary>
        /// A device with a sensor counts as fingerprint, enrolled or not.
        /// </summary>
        public AuthenticationType GetAuthenticationType()
            => GetAvailability() is FingerprintAvailability.Available or FingerprintAvailability.NoFingerprint
                ? AuthenticationType.Fingerprint
                : AuthenticationType.None;

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig,
            CancellationToken cancellationToken = default)
        {
            // Called with the default false, so only biometrics make the prompt available here.
            if (!IsAvailable())
                return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable };

            var callback = new PromptCallback();
            var prompt = new BiometricPrompt(Platform.CurrentActivity, callback);
            var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                .SetTitle(authRequestConfig.Title)
                .SetDescription(authRequestConfig.Reason)
                .SetNegativeButtonText(authRequestConfig.CancelTitle)
                .Build();

            // Cancelling the token cancels the prompt and completes the result with Canceled;
            // disposing the registration after the await means a later cancel does nothing.
            using (cancellationToken.Register(() =>
                   {
                       prompt.CancelAuthentication();
                       callback.Result.TrySetResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled });
                   }))
            {
                prompt.Authenticate(promptInfo);
                // Waits with no timeout until the callback or the token completes the result.
                return await callback.Result.Task;
            }
        }

        /// <summary>
        /// Ends the wait on success or on an error; a rejected finger leaves the prompt open for another try.
        /// </summary>
        private sealed class PromptCallback : BiometricPrompt.AuthenticationCallback
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting code from resuming inline inside
            /// the platform callback or the token's cancel callback.
            /// </summary>
            public TaskCompletionSource<FingerprintAuthenticationResult> Result { get; }
                = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
                => Result.TrySetResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded });

            /// <summary>
            /// A user cancel and the negative button both give Canceled, a system cancel gives
            /// SystemCanceled, temporary and permanent lockouts give TooManyAttempts, and unlisted
            /// codes give Failed. If the token already completed the result, TrySetResult ignores
            /// this error.
            /// </summary>
            public override void OnAuthenticationError(int errorCode, string errString)
                => Result.TrySetResult(new FingerprintAuthenticationResult
                {
                    Status = errorCode switch
                    {
                        BiometricPrompt.ErrorUserCanceled or BiometricPrompt.ErrorNegativeButton => FingerprintAuthenticationResultStatus.Canceled,
                        BiometricPrompt.ErrorCanceled => FingerprintAuthenticationResultStatus.SystemCanceled,
                        BiometricPrompt.ErrorLockout or BiometricPrompt.ErrorLockoutPermanent => FingerprintAuthenticationResultStatus.TooManyAttempts,
                        BiometricPrompt.ErrorNoBiometrics or BiometricPrompt.ErrorHwNotPresent or BiometricPrompt.ErrorHwUnavailable => FingerprintAuthenticationResultStatus.NotAvailable,
                        _ => FingerprintAuthenticationResultStatus.Failed
                    },
                    ErrorMessage = errString ?? string.Empty
                });
        }
    }
}
