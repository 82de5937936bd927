/*
 * Binds app settings for Sentry: an environment name plus separate Sentry MAUI options for four
 * named environments.
 */
using System;
using Lightning.MAUI.Core.Plugins.Configuration;
using Sentry.Maui;

namespace Lightning.MAUI.Core.Model
{
    public class AppSettingsConfiguration
    {
        public SentryConfiguration Sentry { get; set; }
    }

    public class SentryConfiguration
    {
        public string Environment { get; set; }

        public SentryMauiOptions Dev { get; set; }

        public SentryMauiOptions Qa { get; set; }

        public SentryMauiOptions Uat { get; set; }

        public SentryMauiOptions Prod { get; set; }
    }
}
