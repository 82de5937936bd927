using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The device service client.
    /// </summary>
    public class DeviceServiceClient : BaseClient, IDeviceServiceClient
    {
        /// <summary>
        /// The base route is fixed here rather than built from a service name, so it changes only
        /// by editing this constant.
        /// </summary>
        private const string URL = "user/api/v1-users/Device";
        private readonly IRestService _RestService;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceServiceClient"/> class.
        /// </summary>
        public DeviceServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <summary>
        /// Updates the device name and firmware.
        /// </summary>
        /// <param name="deviceId">The device Id.</param>
        /// <param name="deviceName">The device name.</param>
        /// <param name="firmware">The device firmware.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> DeviceNameFirmware(string deviceId, string deviceName, string firmware)
        {
            // The server receives only the name and firmware. The device id travels in the path.
            var deviceParams = new DeviceParams(deviceName, firmware);
            // The device id is inserted into the path unencoded, so a value containing '/' or '?'
            // changes the route.
            return HandleResponse(_RestService.PutAsync<ServiceResult, DeviceParams>($"{URL}/{deviceId}", deviceParams));
        }
    }

    /// <summary>
    /// The device params.
    /// </summary>
    internal sealed class DeviceParams    
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceParams"/> class.
        /// </summary>
        /// <param name="deviceName">The device Name.</param>
        /// <param name="deviceFirmware">The device firmware.</param>
        public DeviceParams(string deviceName, string deviceFirmware)
        {
            // The lower-case property names give the JSON field names "name" and "firmware",
            // assuming the serializer keeps member names as they are.
            this.name = deviceName;
            this.firmware = deviceFirmware;
        }

        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the device firmware.
        /// </summary>
        public string firmware { get; set; }
    }
}
