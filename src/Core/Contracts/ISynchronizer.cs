/*
 * Two sync contracts with the same shape: sync all entities or one entity by id between a local
 * repository and a remote, choosing a source of truth and whether to check for data loss. They
 * differ only in the remote type, ICrud versus ICrudNew, so an implementation is bound to one
 * client style.
 */
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.Contracts
{
    public interface ISynchronizer<T, U> where T : ISharedModel<U>
    {
        Task<ServiceResult> SynchronizeAll(IRepository<T> local, ICrud<T, U> remote, SourceOfTruth sourceOfTruth, bool checkForDataLoss);

        Task<ServiceResult> SynchronizeEntity(IRepository<T> local, ICrud<T, U> remote, U id, SourceOfTruth sourceOfTruth, bool checkForDataLoss);
    }

    public interface ISynchronizerNew<T, U> where T : ISharedModel<U>
    {
        Task<ServiceResult> SynchronizeAll(IRepository<T> local, ICrudNew<T, U> remote, SourceOfTruth sourceOfTruth, bool checkForDataLoss);

        Task<ServiceResult> SynchronizeEntity(IRepository<T> local, ICrudNew<T, U> remote, U id, SourceOfTruth sourceOfTruth, bool checkForDataLoss);
    }
}
