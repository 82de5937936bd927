namespace Lightning.MAUI.Core.Services.Models;

/// <summary>
/// Marks a model that is only read from the server (IReadOnlySynchronizer and IReadyOnlyClient).
/// </summary>
public interface IReadOnlyModel
	: ISharedModel
{
}
