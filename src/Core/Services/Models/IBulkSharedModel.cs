/*
 * Adds a separately typed BulkId to a shared model's Id.
 */
namespace Lightning.MAUI.Core.Services.Models;

public interface IBulkSharedModel<TId, TBulkId>
	: ISharedModel<TId>
{
	TBulkId BulkId { get; }
}
