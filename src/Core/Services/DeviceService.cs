/*
 * Passes a device id, name and firmware string straight to the device service client and returns
 * its task unchanged, without awaiting, logging or catching errors.
 */
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly IDeviceServiceClient _DeviceServiceClient;

		public DeviceService(IDeviceServiceClient deviceServiceClient)
		{
			_DeviceServiceClient = deviceServiceClient;
		}
        public Task<ServiceResult> DeviceNameFirmware(string deviceId, string deviceName, string firmware)
        {
            return _DeviceServiceClient.DeviceNameFirmware(deviceId, deviceName, firmware);
        }
    }
}
