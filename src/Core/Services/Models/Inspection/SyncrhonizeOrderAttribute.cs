namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Sets the position at which a model type starts to synchronize, so that rows referring to others
/// are sent after them.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SyncrhonizeOrderAttribute : Attribute
{
	public SyncrhonizeOrderAttribute(SyncrhonizeOrder synchronizeOrder)
	{
		SynchronizeOrder = synchronizeOrder;
	}

	public SyncrhonizeOrder SynchronizeOrder { get; }
}
