namespace Lightning.MAUI.Core.Services.Models;

/// <summary>
/// Marks a model that syncs in bulks through IBulkCrudSynchronizer and IBulkCrudClient.
/// </summary>
public interface IBulkCrudModel
	: ISharedModel
{
}
