/*
 * Posts an Android system notification that opens MainActivity. The notification type and a
 * JSON-serialized payload travel in the intent extras. The notification type serves as both the
 * pending-intent request code and the notification id. All work runs synchronously, and any
 * failure is logged rather than thrown.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Shared.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Notifications
{
    public class NotificationManager : INotificationManager
    {
        readonly ILogger _log;

        public NotificationManager(ILogger<NotificationManager> logProvider)
        {
            _log = logProvider;
        }

        /// <summary>
        /// This is resolved from the current activity on every access, so a foreground activity
        /// must exist when a notification is sent.
        /// </summary>
        Context Context => Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.ApplicationContext;

        public Task SendNotificationAsync<TPayload>(NotificationType notificationType, string title, string message, TPayload payload)
        {
            using (_log.LogInOut())
            {
                try
                {
                    // If the system notification service cannot be obtained, nothing is posted and
                    // nothing is logged.
                    if (Context.GetSystemService(Context.NotificationService) is Android.App.NotificationManager notificationManager)
                    {
                        var intent = new Intent(Context, typeof(MainActivity));
                        intent.PutExtra("notificationType", notificationType.ToString());
                        // The payload is serialized with Newtonsoft.Json, so the receiver must
                        // deserialize the "payload" extra from a JSON string.
                        intent.PutExtra("payload", JsonConvert.SerializeObject(payload));
                        // The request code is the notification type with UpdateCurrent, so each type
                        // has one pending intent, whose extras are overwritten by the latest call.
                        var pendingIntent = PendingIntent.GetActivity(Context, (int)notificationType, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

#pragma warning disable CS8829
                        // The notification is posted on the "Lightning" channel and cancels itself
                        // when tapped; the message is shown both as collapsed text and as
                        // expandable big text.
                        var notification = new NotificationCompat.Builder(Context, "Lightning")
                            .SetContentIntent(pendingIntent)
                            .SetSmallIcon(2131231022)
                            .SetContentTitle(title)
                            .SetAutoCancel(true)
                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                            .SetContentText(message)
                            .SetPriority((int)NotificationPriority.High)
#pragma warning restore CS8829
                            .SetDefaults((int)NotificationDefaults.Sound)
                            .SetChannelId("Lightning")
                            .Build();

                        // Using the type as the id means a newer notification of the same type
                        // replaces the one already shown.
                        notificationManager.Notify((int)notificationType, notification);
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception is swallowed after logging, so callers never see a faulted
                    // task.
                    _log.LogError(ex, $"Unable to create notification: {notificationType}, {title}, {message}");
                }

                return Task.CompletedTask;
            }
        }
    }
}
