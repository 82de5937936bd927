namespace Lightning.MAUI.Core.Services.Events;

/// <summary>
/// Carries a changed record and the kind of change.
/// </summary>
public sealed class RecordChangedEventArgs<TModel> : EventArgs
{
	public RecordChangedEventArgs(TModel entry, RecordChangeType changeType)
	{
		Entry = entry;
		ChangeType = changeType;
	}

	public TModel Entry { get; }

	public RecordChangeType ChangeType { get; }
}
