/*
 * Wraps an Application Insights TelemetryClient. The constructor sets the instrumentation key and
 * resolves IAppSettings from App.ServiceProvider. It then stamps the device OS, app id, name,
 * version and build number onto the client's global properties, so later exceptions and events
 * carry them. Exceptions and events are sent with small string-property dictionaries, and
 * SetUserId adds or replaces the "&uid" property.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Lightning.MAUI.Core.Framework.Settings;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.Plugins.Analytics.AppInsights
{
    public class AppInsightsService : IAppInsightsService
    {
        readonly TelemetryClient _Telemetry;

        public AppInsightsService(IAIConfig configuration)
        {
            // The configured key is used; with none configured the placeholder stays, since the
            // client refuses a null key.
            _Telemetry = new TelemetryClient
            {
                InstrumentationKey = configuration.InstrumentationKey ?? "YOUR_INSTRUMENTATION_KEY"
            };

            // App.ServiceProvider must already be built and hold IAppSettings, because
            // SetupTelemetry reads Version and BuildNumber from it.
            IAppSettings appSettings = App.ServiceProvider.GetService<IAppSettings>();
            
            SetupTelemetry(configuration, appSettings);
        }

        /// <summary>
        /// The properties are added with Add, which throws on a duplicate key, so this must run
        /// only once per client.
        /// </summary>
        void SetupTelemetry(IAIConfig configuration, IAppSettings settings)
        {
            _Telemetry.Context.Device.OperatingSystem = $"Android {Build.VERSION.SdkInt} ({Build.VERSION.Release})";
            _Telemetry.Context.GlobalProperties.Add("&aid", "com.alvonex.lightning.maui.app");
            _Telemetry.Context.GlobalProperties.Add("&an", "Lightning MAUI");
            _Telemetry.Context.GlobalProperties.Add("&av", settings.Version);
            _Telemetry.Context.GlobalProperties.Add("&abn", settings.BuildNumber.ToString());
        }

        /// <summary>
        /// Only the text is wrapped in a new Exception, so no original stack trace is sent; the
        /// fatal flag is sent as the string "True" or "False".
        /// </summary>
        public void RecordException(string exDescription, bool exFatal)
        {
            _Telemetry.TrackException(new Exception(exDescription), new Dictionary<string, string>
            {
                { "description", exDescription },
                { "fatal", $"{exFatal}" }
            });
        }

        public void RecordException(Exception exception, string description)
        {
            _Telemetry.TrackException(exception, new Dictionary<string, string>
            {
                { "description", description }
            });
        }

        public void SetUserId(string userId)
        {
            // The key check lets repeated calls overwrite the value instead of failing in Add; a
            // null id is stored as an empty string.
            if (_Telemetry.Context.GlobalProperties.ContainsKey("&uid"))
                _Telemetry.Context.GlobalProperties["&uid"] = userId ?? string.Empty;
            else
                _Telemetry.Context.GlobalProperties.Add("&uid", userId ?? string.Empty);
        }

        /// <summary>
        /// Nothing needs to start here, because the client is ready once constructed.
        /// </summary>
        public void StartAnalytics()
        {
        }

        public void TrackEvent(string category, string action)
        {
            // The category becomes the event name and the action is sent as a property.
            _Telemetry.TrackEvent(category, new Dictionary<string, string>
            {
                {"action", action}
            });
        }

        public void TrackEvent(string category, string action, string Label)
        {
            _Telemetry.TrackEvent(category, new Dictionary<string, string>
            {
                {"action", action},
                {"label", Label}
            });
        }
    }
}
