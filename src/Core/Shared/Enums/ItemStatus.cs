/*
 * Submission stage of an item, from in progress through queued for sync to submitted.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum ItemStatus
{
	InProgress,
	ReadyToSubmit,
	QueuedForSync,
	Submitted
}
