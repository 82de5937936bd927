namespace Lightning.MAUI.Core.Plugins.Biometric
{
    /// <summary>
    /// What the biometric prompt shows: its title, the reason below it and the cancel button text.
    /// </summary>
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        public string CancelTitle { get; set; } = "Cancel";
    }
}
