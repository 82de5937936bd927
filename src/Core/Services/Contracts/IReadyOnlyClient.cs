/*
 * Declares a read-only client for models keyed by TId, offering fetch-all and fetch-by-id. TId is
 * contravariant.
 */
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IReadyOnlyClient<T, in TId> where T : ISharedModel<TId>
{
    Task<ServiceResult<IList<T>>> RetrieveAll();

    Task<ServiceResult<T>> Retrieve(TId id);
}
