/*
 * Declares a client that fetches the core application settings inside a ServiceResult.
 */
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IAppSettingsClient
{
    Task<ServiceResult<CoreApplicationSettings>> GetApplicationSettings();
}
