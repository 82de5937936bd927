/*
 * Three authentication kinds. None is the zero value, so default(AuthenticationType) is None.
 */
namespace Lightning.MAUI.Core.Plugins.Biometric
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }
}
