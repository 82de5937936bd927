/*
 * Outcome codes for an authentication attempt. Unknown is the zero value, so an unset status reads
 * Unknown, which is distinct from UnknownError.
 */
namespace Lightning.MAUI.Core.Plugins.Biometric
{
    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied,
        SystemCanceled
    }
}
