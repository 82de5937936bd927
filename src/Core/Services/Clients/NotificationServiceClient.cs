/*
 * Registers a device with the notification service by posting its DeviceInfo to the
 * device-register route. The reply is returned through the shared HandleResponse.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;
using DeviceInfo = Lightning.MAUI.Core.Shared.Models.DeviceInfo;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The notification service client.
    /// </summary>
    public sealed class NotificationServiceClient : BaseClient, INotificationServiceClient
    {
        private const string URL = "notification/api/v1-notification";
        private readonly IRestService _RestService;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationServiceClient"/> class.
        /// </summary>
        public NotificationServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <inheritdoc />
        public Task<ServiceResult> DeviceRegisterAsync(DeviceInfo deviceInfo)
        {
            // Because of the alias in the usings, DeviceInfo here is the app's shared model type,
            // and that type is serialized as the POST body.
            return HandleResponse(_RestService.PostAsync<ServiceResult, DeviceInfo>($"{URL}/device-register", deviceInfo));
        }
    }
}
