namespace Lightning.MAUI.Core.Enums
{
    public enum BiometricType
    {
        /// <summary>
        /// None is 0, so an unset value reads as no biometry.
        /// </summary>
        None, // user does not have biometry on device (Touch ID or Face ID)
        TouchId, // user has fingerprint enrolled on device (Touch ID or Face ID)
        FaceId // user has face enrolled on device (Touch ID or Face ID)
    }
}
