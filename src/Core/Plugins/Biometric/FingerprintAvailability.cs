/*
 * Availability codes. Available, not Unknown, is the zero value, so
 * default(FingerprintAvailability) reads Available.
 */
namespace Lightning.MAUI.Core.Plugins.Biometric
{
    public enum FingerprintAvailability
    {
        Available,
        NoImplementation,
        NoApi,
        NoPermission,
        NoSensor,
        NoFingerprint,
        NoFallback,
        Unknown,
        Denied,
    }
}
