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
		// Always answers no, so callers never take the notification launch path.
		return null;
	}
}
