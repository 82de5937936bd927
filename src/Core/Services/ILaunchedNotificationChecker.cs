/*
 * Declares a check that returns the notification type and payload the app was launched from, or
 * null.
 */
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Services;
public interface ILaunchedNotificationChecker
{
	(NotificationType NotificationType, string Payload)? CheckLaunchedFromNotification();
}
