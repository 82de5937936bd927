/*
 * Declares one client call that sends a device id, device name and firmware string together.
 */
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts
{
    public interface IDeviceServiceClient
    {
        Task<ServiceResult> DeviceNameFirmware(string deviceId, string deviceName, string firmware);
    }
}
