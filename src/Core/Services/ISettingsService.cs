/*
 * Declares device settings: a first-use check per permission type, the device id, the log level
 * and a nullable verbose logging date.
 */
using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.Services;

public interface ISettingsService
{
    bool CheckFirstTimeUse(Type permissionType);
    string GetDeviceId();
    LogEventLevel LogLevel { get; set; }
    DateTime? VerboseLoggingSetDate { get; set; }
}
