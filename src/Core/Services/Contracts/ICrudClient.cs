/*
 * Declares a generic create, read, update and delete client for models keyed by TId. A bulk
 * variant adds batch operations for models that also carry a TBulkId, which lets one call fetch a
 * whole group.
 */
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface ICrudClient<T, TId> where T : ISharedModel<TId>
{
    Task<ServiceResult> Create(T item);

    Task<ServiceResult<T>> Retrieve(TId id);

    Task<ServiceResult<IList<T>>> RetrieveAll();

    Task<ServiceResult> Update(T item);

    Task<ServiceResult> Delete(T item);

    /// <summary>
    /// This overload of Delete takes only the key instead of the full item.
    /// </summary>
    Task<ServiceResult> Delete(TId id);
}

public interface IBulkCrudClient<T, TId, TBulkId> : ICrudClient<T, TId> where T : IBulkSharedModel<TId, TBulkId>
{
    Task<ServiceResult> BulkCreate(IList<T> items);

    /// <summary>
    /// Takes a single TBulkId and returns a list of items.
    /// </summary>
    Task<ServiceResult<IList<T>>> BulkRetrieve(TBulkId bulkId);

    Task<ServiceResult> BulkUpdate(IList<T> items);

    Task<ServiceResult> BulkDelete(IList<T> items);

    Task<ServiceResult> BulkDelete(IList<TId> ids);

}
