/*
 * Holds the Application Insights plugin settings through IAIConfig; AppInsightsService reads its
 * InstrumentationKey.
 */
using Lightning.MAUI.Core.Plugins.Configuration;

namespace Lightning.MAUI.Core.Plugins.Analytics.AppInsights
{
    public class AIConfiguration: ILightningMauiPluginConfiguration, IAIConfig
    {
        public string InstrumentationKey { get; set; }

        public string TrackingId { get; set; }

        public string AppId { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public double DispatchInterval { get; set; }
    }
}
