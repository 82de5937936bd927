// Stands in for AndroidX.Biometric (Xamarin.AndroidX.Biometric): the BiometricManager and BiometricPrompt
// members FingerprintService calls. There is no sensor here, so the answer comes from the environment
// variable LIGHTNING_BIOMETRIC: "success" (default) accepts the finger, "fail" rejects it until the
// prompt locks out, "none" means no biometric is enrolled.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidX.Biometric
{
    public class BiometricManager
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorHwUnavailable = 1;
        public const int BiometricErrorNoneEnrolled = 11;
        public const int BiometricErrorNoHardware = 12;

        public static class Authenticators
        {
            public const int BiometricStrong = 0x000F;
            public const int BiometricWeak = 0x00FF;
            public const int DeviceCredential = 0x8000;
        }

        internal static string Mode
            => (Environment.GetEnvironmentVariable("LIGHTNING_BIOMETRIC") ?? "success").Trim().ToLowerInvariant();

        public static BiometricManager From(Android.Content.Context context) => new();

        /// <summary>
        /// The authenticators argument is ignored here, unlike AndroidX, which checks the requested
        /// kinds against the device; only LIGHTNING_BIOMETRIC decides, so the no-hardware and
        /// unavailable codes never come back.
        /// </summary>
        public int CanAuthenticate(int authenticators)
            => Mode == "none" ? BiometricErrorNoneEnrolled : BiometricSuccess;
    }

    public class BiometricPrompt
    {
        public const int ErrorHwUnavailable = 1;
        public const int ErrorCanceled = 5;
        public const int ErrorLockout = 7;
        public const int ErrorLockoutPermanent = 9;
        public const int ErrorUserCanceled = 10;
        public const int ErrorNoBiometrics = 11;
        public const int ErrorHwNotPresent = 12;
        public const int ErrorNegativeButton = 13;
        private const int MaxAttempts = 5;

        private readonly AuthenticationCallback _callback;
        private CancellationTokenSource _cancellation;

        public BiometricPrompt(Android.App.Activity activity, AuthenticationCallback callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Answers on a worker thread, as the system prompt does after the user touches the sensor.
        /// </summary>
        public void Authenticate(PromptInfo info)
        {
            var cancellation = _cancellation = new CancellationTokenSource();
            Task.Run(async () =>
            {
                await Task.Delay(200);
                if (cancellation.IsCancellationRequested)
                    return;
                switch (BiometricManager.Mode)
                {
                    case "none":
                        _callback.OnAuthenticationError(ErrorNoBiometrics, "No fingerprints enrolled.");
                        break;
                    case "fail":
                        for (var attempt = 0; attempt < MaxAttempts; attempt++)
                            _callback.OnAuthenticationFailed();
                        _callback.OnAuthenticationError(ErrorLockout, "Too many attempts. Try again later.");
                        break;
                    default:
                        _callback.OnAuthenticationSucceeded(new AuthenticationResult());
                        break;
                }
            });
        }

        public void CancelAuthentication()
        {
            if (_cancellation is { IsCancellationRequested: false })
            {
                _cancellation.Cancel();
                _callback.OnAuthenticationError(ErrorCanceled, "Fingerprint operation canceled.");
            }
        }

        public abstract class AuthenticationCallback
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }

            public virtual void OnAuthenticationFailed() { }

            public virtual void OnAuthenticationError(int errorCode, string errString) { }
        }

        public class AuthenticationResult
        {
        }

        public class PromptInfo
        {
            public string Title { get; private set; }
            public string Description { get; private set; }
            public string NegativeButtonText { get; private set; }

            public class Builder
            {
                private readonly PromptInfo _info = new();

                public Builder SetTitle(string title) { _info.Title = title; return this; }
                public Builder SetDescription(string description) { _info.Description = description; return this; }
                public Builder SetNegativeButtonText(string text) { _info.NegativeButtonText = text; return this; }
                /// <summary>
                /// No checks here, unlike AndroidX, whose build() throws when the title is empty or
                /// when the negative button text is missing without device credential allowed.
                /// </summary>
                public PromptInfo Build() => _info;
            }
        }
    }
}
