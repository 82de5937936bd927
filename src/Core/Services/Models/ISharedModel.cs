namespace Lightning.MAUI.Core.Services.Models;

/// <summary>
/// Root marker of every model that is shared with the server and can be synchronized.
/// </summary>
public interface ISharedModel
{
}

/// <summary>
/// Shared model keyed by an identifier of type TId.
/// </summary>
public interface ISharedModel<TId>
	: ISharedModel
{
	TId Id { get; }
}
