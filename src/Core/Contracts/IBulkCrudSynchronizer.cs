/*
 * Extends the CRUD synchronizer contract with a bulk pass that syncs a local repository against a
 * bulk client for one bulk id, with a source of truth and an optional data-loss check.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Contracts
{
    public interface IBulkCrudSynchronizer<T, TId, TBulkId> : ICrudSynchronizer<T, TId>
        where T : IBulkSharedModel<TId, TBulkId>
    {
        Task<ServiceResult> SynchronizeItems(IRepository<T> local, IBulkCrudClient<T, TId, TBulkId> remote, TBulkId bulkId, SourceOfTruth sourceOfTruth, bool checkForDataLoss);
    }
}
