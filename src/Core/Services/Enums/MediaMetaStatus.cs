/*
 * Marks a media item's change or sync state; zero, the default, is None.
 */
namespace Lightning.MAUI.Core.Services.Enums;

public enum MediaMetaStatus
{
	None = 0, New = 1, Updated = 2, Deleted = 3, Rotated = 4, Migrated = 5, SyncRequired = 6, Synced = 7, Incoming = 8, Current = 9, Progressive = 10
}
