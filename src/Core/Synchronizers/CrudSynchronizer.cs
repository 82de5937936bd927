/*
 * Reconciles a local repository of T with a remote CRUD client, one pair of copies at a time.
 * SynchronizeAll reads every remote item and then every local item. GetPairs matches them by Id
 * and drops pairs that already compare equal, and each remaining pair goes through
 * SynchronizePair. SynchronizeItem does the same for one id, using the subclass's GetLocalItem.
 * SynchronizePair picks a write from which copies exist and the SourceOfTruth: Server makes local
 * match remote, and any other value pushes local state to the remote. Exceptions are passed to
 * SendException and returned as an Error result with the exception message.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Synchronizers
{
    /// <summary>
    /// T must expose an Id of type TId, and both pairing and GetLocalItem key on it.
    /// </summary>
    public abstract class CrudSynchronizer<T, TId> : BaseSynchronizer, ICrudSynchronizer<T, TId> where T : class, ISharedModel<TId>
    {
        /// <summary>
        /// Resolved from ServiceProvider on each access rather than cached, so every SyncLog call
        /// resolves it again to read LogLevel.
        /// </summary>
        protected IAppSettingsService AppSettingsService => ServiceProvider.GetService<IAppSettingsService>()!;

        /// <summary>
        /// Property names left out of the PropertiesEqual checks in both GetPairs and
        /// SynchronizePair; subclasses override it to exclude fields from the comparison.
        /// </summary>
        protected virtual string[]? IgnoreFields { get; } = null;

        /// <summary>
        /// A failed RetrieveAll result is returned unchanged before the local store is read. A
        /// failing pair does not stop the loop. The result is Success only if every pair returned
        /// Success, otherwise Failure, and an empty pair list yields Success.
        /// </summary>
        public virtual async Task<ServiceResult> SynchronizeAll(
            IRepository<T> local,
            ICrudClient<T, TId> remote,
            SourceOfTruth sourceOfTruth,
            bool checkForDataLoss
        )
        {
            SyncLog($"Started {typeof(T).Name}, sourceOfTruth: {sourceOfTruth}.");

            try
            {
                var retrieveAllResult = await remote.RetrieveAll();

                if (retrieveAllResult.Status != ServiceResultStatus.Success)
                {
                    SyncLog($"RetrieveAll failed with result: {retrieveAllResult.Status} / {retrieveAllResult.Message}.");
                    return retrieveAllResult;
                }

                var remoteItems = retrieveAllResult.Payload;
                var localItems = await local.GetAllAsync();

                SyncLog($"Got {remoteItems?.Count} remote items and found {localItems?.Count} local items");

                // skipEquals true drops pairs whose properties already match, so the loop only
                // writes differing or one-sided items.
                var pairs = GetPairs(localItems!, remoteItems!, true);

                bool allPairsSynced = true;

                SyncLog($"Found {pairs?.Count} pairs to sync.");

                foreach (var pair in pairs!)
                {
                    // checkEquals is false because GetPairs already filtered out equal pairs.
                    var syncResult = await SynchronizePair(
                        local,
                        remote,
                        pair.Item1,
                        pair.Item2,
                        sourceOfTruth,
                        checkEquals: false
                    );

                    if (syncResult.Status != ServiceResultStatus.Success)
                    {
                        SyncLog($"Syncing of {pair.Item1} and {pair.Item2} failed.");
                    }

                    // &= keeps the flag false once any pair has failed.
                    allPairsSynced &= syncResult.Status == ServiceResultStatus.Success;
                }

                var serviceResult = new ServiceResult
                {
                    Status = allPairsSynced ? ServiceResultStatus.Success : ServiceResultStatus.Failure
                };

                SyncLog($"Sync done with result {serviceResult.Status}.");

                return serviceResult;
            }
            catch (Exception ex)
            {
                // Exceptions from the remote client, the repository or the pairing end up here and
                // become an Error result instead of propagating.
                SendException(ex);

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// A failed Retrieve result is returned as is, without reading the local store. checkEquals
        /// is true here because this single pair was never prefiltered.
        /// </summary>
        public virtual async Task<ServiceResult> SynchronizeItem(
            IRepository<T> local,
            ICrudClient<T, TId> remote,
            TId id,
            SourceOfTruth sourceOfTruth,
            bool checkForDataLoss
        )
        {
            SyncLog($"Started {typeof(T).Name}, itemId: {id}, sourceOfTruth: {sourceOfTruth}.");

            try
            {
                var retrieveResult = await remote.Retrieve(id);

                if (retrieveResult.Status != ServiceResultStatus.Success)
                {
                    SyncLog($"Retrieve {id} failed with result: {retrieveResult.Status} / {retrieveResult.Message}.");
                    return retrieveResult;
                }

                var remoteEntity = retrieveResult.Payload;
                var localEntity = await GetLocalItem(local, id);

                var serviceResult = await SynchronizePair(
                    local,
                    remote,
                    localEntity,
                    remoteEntity,
                    sourceOfTruth,
                    checkEquals: true
                    );

                SyncLog($"Syncing of remote {remoteEntity} and local {localEntity} done with result {serviceResult.Status}.");

                return serviceResult;
            }
            catch (Exception ex)
            {
                SendException(ex);

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Subclasses supply the local lookup; a null result makes SynchronizePair treat the item
        /// as remote-only.
        /// </summary>
        protected abstract Task<T?> GetLocalItem(IRepository<T> local, TId id);
        
        /// <summary>
        /// Each local item is paired with the first remote item that has an equal Id, and remote
        /// items that no local item claimed are appended as (null, remote). Example: local [A, B],
        /// remote [A2, B2, C], where B2 equals B and A2 differs. With skipEquals the result is [(A,
        /// A2), (null, C)]; without it the result is [(A, A2), (B, B2), (null, C)].
        /// </summary>
        protected IList<Tuple<T?, T?>> GetPairs(IList<T> localItems, IList<T> remoteItems, bool skipEquals)
        {
            var items = new List<Tuple<T?, T?>>();

            // ToList makes a copy, so removing matched items here leaves the caller's remote list
            // untouched.
            var unMatched = remoteItems.ToList();

            foreach (var localItem in localItems)
            {
                var remoteItem = remoteItems.FirstOrDefault(x => x.Id.Equals(localItem.Id));

                // When skipEquals is false, every local item is kept whatever its remote match.
                if (!skipEquals || !localItem.PropertiesEqual(remoteItem, ignore: IgnoreFields))
                {
                    items.Add(Tuple.Create<T?, T?>(localItem, remoteItem));
                }

                if (remoteItem != null)
                {
                    unMatched.Remove(remoteItem);
                }
            }

            items.AddRange(unMatched.Select(x => Tuple.Create((T?)default(T), x)));

            return items;
        }

        /// <summary>
        /// With both copies present, Server overwrites local with remote and any other value
        /// updates the remote from local. Only local: Server deletes it locally, otherwise it is
        /// created remotely. Only remote: Server saves it locally, otherwise it is deleted
        /// remotely. Neither: Failure. Remote calls return the client's own result, and local
        /// writes report Success.
        /// </summary>
        protected virtual async Task<ServiceResult> SynchronizePair(
            IRepository<T> local,
            ICrudClient<T, TId> remote,
            T? localItem,
            T? remoteItem,
            SourceOfTruth sourceOfTruth,
            bool checkEquals
        )
        {
            SyncLog($"Started {typeof(T).Name}, localItem: {localItem}, remoteItem: {remoteItem}, sourceOfTruth: {sourceOfTruth}, checkEquals: {checkEquals}.");

            try
            {
                if (localItem != null)
                {
                    if (remoteItem != null)
                    {
                        // Matching properties end the pair as Success with no write.
                        if (checkEquals && remoteItem.PropertiesEqual(localItem, ignore: IgnoreFields))
                        {
                            SyncLog("Local and Remote properties are equal.");
                            return new ServiceResult { Status = ServiceResultStatus.Success };
                        }

                        if (sourceOfTruth == SourceOfTruth.Server)
                        {
                            await local.SaveAsync(remoteItem);
                            SyncLog("Local saved data from Remote.");
                            return new ServiceResult { Status = ServiceResultStatus.Success };
                        }

                        SyncLog("Remote updated from Local.");
                        var updateResult = await remote.Update(localItem);
                        return updateResult;
                    }
                    
                    if (sourceOfTruth == SourceOfTruth.Server)
                    {
                        await local.DeleteAsync(localItem);
                        SyncLog("Only local exists, remove local.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }

                    SyncLog("Only the local exists, create on remote.");
                    var createResult = await remote.Create(localItem);
                    return createResult;
                }

                if (remoteItem != null)
                {
                    if (sourceOfTruth == SourceOfTruth.Server)
                    {
                        await local.SaveAsync(remoteItem);
                        SyncLog("Only remote exists, create locally.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }

                    SyncLog("Only remote exists, delete remote.");
                    var deleteResult = await remote.Delete(remoteItem);
                    return deleteResult;
                }

                return new ServiceResult { Status = ServiceResultStatus.Failure };
            }
            catch (Exception ex)
            {
                SendException(ex);

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Logs with the concrete subclass name, the caller's member name via CallerMemberName and
        /// the configured log level; nothing is logged when Log is null.
        /// </summary>
        protected override void SyncLog(string message, [CallerMemberName] string method = "?")
        {
            Log?.LogDebug(GetType().Name, message, AppSettingsService.LogLevel, method);
        }
    }
}
