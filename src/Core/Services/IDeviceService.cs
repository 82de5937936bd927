/*
 * Sends a device id, a name and firmware, and returns a ServiceResult.
 */
using Lightning.MAUI.Core.Shared.Models;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IDeviceService
{
    Task<ServiceResult> DeviceNameFirmware(string deviceId, string deviceName, string firmware);
}
