/*
 * Records an Exception with a description, which is required here, unlike the AppInsights
 * overload.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Analytics.Sentry;

public interface ISentryService
{
    void RecordException(Exception exception, string description);
}
