/*
 * Declares one call that registers the device using the shared DeviceInfo model.
 */
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface INotificationServiceClient
{
    Task<ServiceResult> DeviceRegisterAsync(Lightning.MAUI.Core.Shared.Models.DeviceInfo deviceInfo);
}
