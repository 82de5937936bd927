/*
 * Analytics contract: start, set a user id, and track events with or without a label. Exceptions
 * are recorded either as a description with a fatal flag or as an Exception object.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Analytics.AppInsights;

public interface IAppInsightsService
{
    void StartAnalytics();

    void SetUserId(string userId);

    void TrackEvent(string category, string action);

    void TrackEvent(string category, string action, string Label);

    void RecordException(string exDescription, bool exFatal);

    void RecordException(Exception exception, string description = null);
}
