/*
 * Reconciles locally stored items of a bulk-capable model with the remote copies reached through a
 * bulk client. SynchronizeItems loads the remote items for one bulk id, or all of them when that
 * id counts as default. It loads the local items through the subclass hook. SynchronizeAll loads
 * everything, but only when the client is also a bulk client; otherwise it hands off to the base
 * class. Both paths feed SynchronizeAsync, which pairs the items and splits them into local-only,
 * remote-only and matched sets. It then either rewrites the repository from the remote data or
 * pushes the local data to the remote side.
 */
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Synchronizers {

    /// <summary>
    /// Subclasses decide when a bulk id counts as default and how local items are queried for a
    /// bulk id; the rest of the sync flow is shared.
    /// </summary>
    public abstract class BulkCrudSynchronizer<T, TId, TBulkId> : CrudSynchronizer<T, TId>, IBulkCrudSynchronizer<T, TId, TBulkId> where T : class, IBulkSharedModel<TId, TBulkId> {

        /// <summary>
        /// Returning true makes GetRemoteItemsAsync fetch every remote item instead of only the
        /// bulk subset.
        /// </summary>
        protected abstract bool IsDefaultBulkId(TBulkId bulkId);

        protected abstract Task<ServiceResult<IList<T>>> GetLocalItemsAsync(IRepository<T> repository, TBulkId bulkId);

        /// <summary>
        /// A failed fetch ends the run with a generic Error message and logs the underlying
        /// message; any exception goes to SendException and is returned as an Error carrying the
        /// exception text.
        /// </summary>
        public async Task<ServiceResult> SynchronizeItems(IRepository<T> repository, IBulkCrudClient<T, TId, TBulkId> client, TBulkId bulkId, SourceOfTruth sourceOfTruth, bool checkForDataLoss) {
            SyncLog($"Started {typeof(T).Name}, bulkId: {bulkId}, sourceOfTruth: {sourceOfTruth}.");

            try {
                ServiceResult<IList<T>> remoteResult = await GetRemoteItemsAsync(bulkId, client);
                if (remoteResult.Status != ServiceResultStatus.Success) {
                    SyncLog("GetRemoteItemsAsync failed with no successful results. " + remoteResult.Message);
                    return new ServiceResult() { Status = ServiceResultStatus.Error, Message = "Failed to retrieve remote items." };
                }

                ServiceResult<IList<T>> localResult = await GetLocalItemsAsync(repository, bulkId);
                if (localResult.Status != ServiceResultStatus.Success) {
                    SyncLog("GetLocalItemsAsync failed with no successful results. " + localResult.Message);
                    return new ServiceResult() { Status = ServiceResultStatus.Error, Message = "Failed to retrieve local items." };
                }

                IList<T> remoteItems = remoteResult.Payload!;
                IList<T> localItems = localResult.Payload!;

                ServiceResult syncResult = await SynchronizeAsync(repository, client, localItems, remoteItems, sourceOfTruth, checkForDataLoss);

                return syncResult;
            } catch (Exception ex) {
                SendException(ex);
                return new ServiceResult() { Status = ServiceResultStatus.Error, Message = ex.Message };
            }
        }

        public override async Task<ServiceResult> SynchronizeAll(IRepository<T> repository, ICrudClient<T, TId> client, SourceOfTruth sourceOfTruth, bool checkForDataLoss) {
            SyncLog($"Started {typeof(T).Name}, sourceOfTruth: {sourceOfTruth}.");

            // Only a bulk client can take part in the bulk flow below; any other client falls back
            // to the inherited implementation.
            if (client is IBulkCrudClient<T, TId, TBulkId> bulkClient) {
                try {
                    // Unlike SynchronizeItems, this always retrieves all remote items and does not
                    // call GetRemoteItemsAsync, so overrides of that method have no effect here.
                    ServiceResult<IList<T>> remoteResult = await client.RetrieveAll();
                    if (remoteResult.Status != ServiceResultStatus.Success) {
                        SyncLog("GetRemoteItemsAsync failed with no successful results. " + remoteResult.Message);
                        return new ServiceResult() { Status = ServiceResultStatus.Error, Message = "Failed to retrieve remote items." };
                    }

                    IList<T> remoteItems = remoteResult.Payload!;
                    List<T> localItems = await repository.GetAllAsync();

                    ServiceResult syncResult = await SynchronizeAsync(repository, bulkClient, localItems, remoteItems, sourceOfTruth, checkForDataLoss);

                    return syncResult;
                } catch (Exception ex) {
                    SendException(ex);
                    return new ServiceResult() { Status = ServiceResultStatus.Error, Message = ex.Message };
                }
            } else {
                return await base.SynchronizeAll(repository, client, sourceOfTruth, checkForDataLoss);
            }
        }

        protected virtual async Task<ServiceResult<IList<T>>> GetRemoteItemsAsync(TBulkId bulkId, IBulkCrudClient<T, TId, TBulkId> client) {
            if (IsDefaultBulkId(bulkId)) {
                return await client.RetrieveAll();
            }
            return await client.BulkRetrieve(bulkId);
        }

        /// <summary>
        /// Reads each pair as (local, remote): a missing first item puts the second into
        /// remoteOnlyItems, a missing second item puts the first into localOnlyItems, and only
        /// pairs with both sides are returned.
        /// </summary>
        protected IList<Tuple<T, T>> SeparatePairs(IList<Tuple<T, T>> pairs, out IList<T> localOnlyItems, out IList<T> remoteOnlyItems) {
            localOnlyItems = new List<T>()!;
            remoteOnlyItems = new List<T>()!;

            List<Tuple<T, T>> validPairs = new List<Tuple<T, T>>()!;
            foreach (var pair in pairs) {
                if (pair.Item1 == null) {
                    remoteOnlyItems.Add(pair.Item2);
                } else if (pair.Item2 == null) {
                    localOnlyItems.Add(pair.Item1);
                } else {
                    validPairs.Add(pair);
                }
            }
            return validPairs!;
        }

        private async Task<ServiceResult> SynchronizeAsync(IRepository<T> repository, IBulkCrudClient<T, TId, TBulkId> client, IList<T> localItems, IList<T> remoteItems, SourceOfTruth sourceOfTruth, bool checkForDataLoss) {
            IList<Tuple<T, T>> updatePairs = new List<Tuple<T, T>>()!;

            SyncLog($"Got {remoteItems.Count} remote items and found {localItems.Count} local items");

            // Pairing only happens when both sides have items; if either list is empty, the other
            // list is used as it is, so every item in it counts as one-sided. After SeparatePairs
            // the two list variables hold only the unmatched items.
            if (remoteItems.Any() && localItems.Any()) {
                var syncPairs = GetPairs(localItems, remoteItems, true)!;
                SyncLog($"Found {syncPairs?.Count} pairs to sync.");

                updatePairs = SeparatePairs(syncPairs!, out localItems, out remoteItems);
                SyncLog($"Found {updatePairs.Count} pairs to update.");
            }

            if (sourceOfTruth == SourceOfTruth.Server) {
                // Example: the remote side returns 0 items and 3 local items exist; with
                // checkForDataLoss the run stops with PotentialDataLoss and changes nothing, and
                // without it all 3 local items are deleted.
                var dataLoss = !remoteItems.Any() && localItems.Any() && checkForDataLoss;
                if (dataLoss) {
                    SyncLog("Hardstop: PotentialDataLoss");
                    return new ServiceResult() { Status = ServiceResultStatus.PotentialDataLoss };
                }

                // Collect all operations
                var tasks = new List<Task>()!;

                // With the server as source of truth, local-only items are removed, remote-only
                // items are inserted and matched pairs are overwritten with their remote side
                // (Item2).
                if (localItems.Any()) {
                    tasks.Add(repository.DeleteAllAsync(localItems));
                }

                if (remoteItems.Any()) {
                    tasks.Add(repository.InsertAllAsync(remoteItems));
                }

                if (updatePairs.Any()) {
                    tasks.Add(repository.InsertOrReplaceAllAsync(updatePairs.Select(x => x.Item2!).ToList()));
                }

                // Run all operations in parallel
                await Task.WhenAll(tasks);

                SyncLog($"{sourceOfTruth} sourceOfTruth sync done successfully.");
                return new ServiceResult() { Status = ServiceResultStatus.Success };
            } else {
                // Otherwise the local side wins: remote-only items are deleted remotely,
                // local-only items are created remotely and matched pairs are updated with their
                // local side (Item1). Each call starts only after the previous one has finished,
                // and a failure does not stop the later calls.
                bool allOperationsSucceeded = true;

                if (remoteItems.Any()) {
                    allOperationsSucceeded &= await RunBulkOperation(client.BulkDelete(remoteItems));
                    // The logged status is the cumulative flag, so once an earlier step has failed
                    // every later step also logs Error.
                    SyncLog($"Delete operation done with result {(allOperationsSucceeded ? ServiceResultStatus.Success : ServiceResultStatus.Error)}");
                }

                if (localItems.Any()) {
                    allOperationsSucceeded &= await RunBulkOperation(client.BulkCreate(localItems));
                    SyncLog($"Create operation done with result {(allOperationsSucceeded ? ServiceResultStatus.Success : ServiceResultStatus.Error)}");
                }

                if (updatePairs.Any()) {
                    allOperationsSucceeded &= await RunBulkOperation(client.BulkUpdate(updatePairs.Select(x => x.Item1!).ToList()));
                    SyncLog($"Update operation done with result {(allOperationsSucceeded ? ServiceResultStatus.Success : ServiceResultStatus.Error)}");
                }

                var result = new ServiceResult() { Status = allOperationsSucceeded ? ServiceResultStatus.Success : ServiceResultStatus.Error };

                SyncLog($"Sync done with result {result.Status}.");
                return result;
            }
        }

        /// <summary>
        /// Awaits the client call's task and maps Success to true and every other status to false.
        /// </summary>
        private async Task<bool> RunBulkOperation(Task<ServiceResult> bulkOperation) {
            var result = await bulkOperation;
            return result.Status == ServiceResultStatus.Success;
        }

        /// <summary>
        /// Logs under this class's name at the configured app log level and passes the calling
        /// method's name; nothing is logged when Log is null.
        /// </summary>
        protected override void SyncLog(string message, [CallerMemberName] string method = "?") {
            Log?.LogDebug(nameof(BulkCrudSynchronizer<T, TId, TBulkId>), message, AppSettingsService.LogLevel, method);
        }

    }
}
