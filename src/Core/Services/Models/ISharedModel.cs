namespace Lightning.MAUI.Core.Services.Models;

/// <summary>
/// Shared model keyed by an identifier of type TId.
/// </summary>
public interface ISharedModel<TId>
	: ISharedModel
{
	TId Id { get; }
}
