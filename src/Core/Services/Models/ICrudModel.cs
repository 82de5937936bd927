namespace Lightning.MAUI.Core.Services.Models;

/// <summary>
/// Marks a model that syncs both ways through ICrudSynchronizer and ICrudClient.
/// </summary>
public interface ICrudModel
	: ISharedModel
{
}
