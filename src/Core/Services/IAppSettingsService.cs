using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Framework.Settings;

namespace Lightning.MAUI.Core.Services;

public interface IAppSettingsService
{
    IAppSettings AppSettings { get; }

    CoreApplicationSettings CoreApplicationSettings { get; }

    bool IsUpdateAvailable { get; }

    bool IsUpdateRequired { get; }

    /// <summary>
    /// LogLevel is the only settable member here.
    /// </summary>
    LogEventLevel LogLevel { get; set; }
}
