/*
 * Outcomes of a biometric check, covering success, failure, cancellation, lockout and
 * unavailability; kBiometricNone is zero and so the default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum BiometricStatus
    {
        kBiometricNone,
        kBiometricSuccess,
        kBiometricFailed,
        kBiometricFallbackRequested,
        kBiometricCancelled,
        kBiometricLockout,
        kBiometricNotAvailable,
        kBiometricNotEnrolled,
        kBiometricDenied,
        kBiometricUnknowError,
        kBiometricSystemCanceled
    }
}
