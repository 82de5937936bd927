/*
 * Read-only application settings: version, build number, platform, target environment, client
 * credentials, and toggles such as EnableTneOffline and Play Store use. Every member is get-only,
 * so consumers can read but not change them.
 */
using System;
using Lightning.MAUI.Core.Framework.Enums;

namespace Lightning.MAUI.Core.Framework.Settings
{
    /// <summary>
    /// Contains all the application settings
    /// </summary>
    public interface IAppSettings
    {
        public string Version { get; }
        public long BuildNumber { get; }
        public string Platform { get; }
        public EnvironmentEnum Environment { get; }
        public string LightningClientId { get; }
        public string LightningClientSecret { get; }
        public bool EnableTneOffline { get; }
        public bool UsePlayStore { get; }
        public string PlayStoreUrl { get; }
    }
}
