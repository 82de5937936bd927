using Lightning.MAUI.Core.Shared.Enums;
using Microsoft.Maui.Storage;

namespace Lightning.MAUI.Core.Services;

/// <summary>
/// Helps to check whether application is launched from notification or not.
/// </summary>
public class LaunchedNotificationChecker : ILaunchedNotificationChecker
{
	/// <summary>
	/// Checks the app is launched from any kinds of notification or not.
	/// </summary>
	/// <returns><see langword="null"/> if app is not launched from notification. <see cref="NotificationType"/> if Notification is launched.</returns>
	public (NotificationType NotificationType, string Payload)? CheckLaunchedFromNotification() {
		// A tapped notification starts the activity with the extras NotificationManager puts on its
		// intent; they are taken off once read, so one launch is reported once.
		var intent = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Intent;
		if (!Enum.TryParse(intent?.GetStringExtra("notificationType"), out NotificationType notificationType))
			return null;
		var payload = intent!.GetStringExtra("payload");
		intent.RemoveExtra("notificationType");
		return (notificationType, payload);
	}
}
