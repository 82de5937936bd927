namespace Lightning.MAUI.Core.Plugins.Biometric
{
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        /// <summary>
        /// The platform's text for a failure; empty on success.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
