/*
 * Contract for one-way syncing from a read-only client into a local repository, for all items or
 * one id, with no source-of-truth or data-loss options.
 */
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Contracts
{
    public interface IReadOnlySynchronizer<T, TId> where T : ISharedModel<TId>
    {
        Task<ServiceResult> SynchronizeAll(IRepository<T> local, IReadyOnlyClient<T, TId> remote);
        Task<ServiceResult> SynchronizeItem(IRepository<T> local, IReadyOnlyClient<T, TId> remote, TId id);
    }
}
