using Firebase.Messaging;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Shared.Enums;
using DeviceInfo = Lightning.MAUI.Core.Shared.Models.DeviceInfo;
using DeviceType = Lightning.MAUI.Core.Shared.Enums.DeviceType;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Platforms.Android
{
    /// <summary>
    /// Receives the push token and the push messages (data keys notificationType and payload, as
    /// NotificationManager puts them on a notification's intent) and hands them to the app.
    /// </summary>
    public class LightningMessagingService : FirebaseMessagingService
    {
        /// <summary>
        /// The token is what the device registers with the server after sign-in; a new token while a
        /// user is signed in is registered at once.
        /// </summary>
        public override void OnNewToken(string token)
        {
            App.ServiceProvider.GetRequiredService<IAuthenticationService>().DeviceInfo = new DeviceInfo { Platform = DeviceType.Fcm, Handle = token };
            Task.Run(App.ServiceProvider.GetRequiredService<IAppService>().RegisterForPushNotificationsAsync);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data.TryGetValue("notificationType", out var type) && Enum.TryParse(type, out NotificationType notificationType))
                App.ServiceProvider.GetRequiredService<IAppService>().RaiseNotificationReceived(notificationType, message.Data.TryGetValue("payload", out var payload) ? payload : null);
        }
    }
}
