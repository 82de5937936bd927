/*
 * Three settable string settings for Application Insights: instrumentation key, app id and app
 * name.
 */
namespace Lightning.MAUI.Core.Plugins.Analytics.AppInsights;

public interface IAIConfig
{
    string InstrumentationKey { get; set; }
    string AppId { get; set; }
    string AppName { get; set; }
}
