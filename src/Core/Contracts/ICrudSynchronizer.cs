/*
 * Contract for syncing a local repository with a CRUD client, either every item or one item by id;
 * the caller chooses which side wins through SourceOfTruth and whether to check for data loss.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Contracts
{
    public interface ICrudSynchronizer<T, TId>
        where T : ISharedModel<TId>
    {
        Task<ServiceResult> SynchronizeAll(IRepository<T> local, ICrudClient<T, TId> remote, SourceOfTruth sourceOfTruth, bool checkForDataLoss);

        Task<ServiceResult> SynchronizeItem(IRepository<T> local, ICrudClient<T, TId> remote, TId id, SourceOfTruth sourceOfTruth, bool checkForDataLoss);
    }
}
