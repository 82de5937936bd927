/*
 * Kinds of notification: claim assignment, update and rejection, plus TNE and inventory sheet
 * sync.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum NotificationType
{
	ClaimAssignedNotification,
	ClaimUpdatedNotification,
	ClaimUnassignedNotification,
	ClaimRejectedNotification,
	TneSyncNotification,
	ContentInventorySheetSyncNotification,
}
