/*
 * One generic asynchronous send that takes a NotificationType, a title, a message and a payload of
 * any type.
 */
using Lightning.MAUI.Core.Shared.Enums;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Notifications;

public interface INotificationManager
{
    Task SendNotificationAsync<TPayload>(NotificationType notificationType, string title, string message, TPayload payload);
}
