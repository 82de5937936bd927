/*
 * Records an exception twice: it is logged locally, and it is also captured to Sentry when the SDK
 * is enabled.
 */
using System;
using Lightning.MAUI.Core.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

using Sentry;

namespace Lightning.MAUI.Core.Plugins.Analytics.Sentry
{
    public class SentryService : ISentryService
    {
        readonly ILogger<SentryService> _log;

        public SentryService(IServiceProvider serviceProvider)
        {
            // The logger is resolved optionally and may be null, so it is used with a
            // null-conditional call.
            _log = serviceProvider.GetService<ILogger<SentryService>>();
        }

        public void StartAnalytics()
        {
        }

        public void RecordException(Exception exception, string description)
        {
            _log?.LogException(description, exception);

            // Capture happens only if the Sentry SDK has been initialized; the description goes to
            // the log only, not to Sentry.
            if (SentrySdk.IsEnabled)
            {
                SentrySdk.CaptureException(exception);
            }
        }
    }
}
