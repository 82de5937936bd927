/*
 * Names the kind of change made to a record; Create is zero.
 */
namespace Lightning.MAUI.Core.Services.Events;

public enum RecordChangeType
{
	Create, Update, Delete
}
