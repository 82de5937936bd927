/*
 * Reconciles a local repository of T with a remote ICrud source, pairing items by Id and letting
 * the server merge conflicts. SynchronizeAll pairs every local item with its remote match and
 * appends remote-only items, then runs SynchronizePair on each pair. SynchronizeEntity does the
 * same for one id, using the subclass's GetLocalEntity. SynchronizePair compares all properties
 * first and skips equal copies. When the two copies differ and Server is the source of truth, it
 * uploads the local copy, fetches the server's result back by Id and saves that locally.
 * Exceptions go to SendException and come back as Error results.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Synchronizers
{
    /// <summary>
    /// U is the Id type; ISharedModel&lt;U&gt; supplies the Id used for pairing.
    /// </summary>
    public abstract class MergeSynchronizer<T, U> : BaseSynchronizer, ISynchronizer<T, U>
            where T : class, ISharedModel<U>
    {
        /// <summary>
        /// Resolved from ServiceProvider on each access, and read by every SyncLog call.
        /// </summary>
        protected IAppSettingsService AppSettingsService => ServiceProvider.GetService<IAppSettingsService>()!;

        /// <summary>
        /// Every local item is paired even when it equals its remote copy, because the equality
        /// check happens inside SynchronizePair. The result is Success only if all pairs succeed.
        /// </summary>
        public async Task<ServiceResult> SynchronizeAll(IRepository<T> local, ICrud<T, U> remote, SourceOfTruth sourceOfTruth, bool checkForDataLoss)
        {
            SyncLog($"Started {typeof(T).Name}, sourceOfTruth: {sourceOfTruth}.");

            try
            {
                var result = await remote.Retrieve();

                if (result.Status != ServiceResultStatus.Success)
                {
                    SyncLog($"Retrieve failed with result: {result.Status} / {result.Message}.");
                    return result;
                }

                var remoteData = result.Payload;

                var localData = await local.GetAllAsync();

                var data = new List<Tuple<T?, T?>>();

                SyncLog($"Got {remoteData!.Count} remote items and found {localData?.Count} local items");

                foreach (var localItem in localData!)
                {
                    var item = remoteData.FirstOrDefault(x => x.Id.Equals(localItem.Id));

                    data.Add(Tuple.Create<T?, T?>(localItem, item));

                    // The match is removed from the retrieved payload itself. A later local item
                    // with the same Id then finds the next remote duplicate, and whatever remains
                    // afterwards is the set of remote-only items.
                    if (item != null)
                    {
                        remoteData.Remove(item);
                    }
                }

                // The logged count covers only pairs that have a local item, since remote-only
                // pairs are appended on the next line.
                SyncLog($"Found {data.Count} pairs to sync");

                // Example: local [A, B] and remote [B2, C] give [(A, null), (B, B2), (null, C)].
                data.AddRange(remoteData.Select(x => Tuple.Create((T?)default(T), x)));

                bool isAllDataSynced = true;

                foreach (var pair in data)
                {
                    var syncResult = await SynchronizePair(local, remote, pair.Item1, pair.Item2, sourceOfTruth);

                    if (syncResult.Status != ServiceResultStatus.Success)
                    {
                        SyncLog($"Syncing of {pair.Item1} and {pair.Item2} failed.");
                    }

                    // &= keeps the flag false after any non-Success pair; an empty list leaves it
                    // true.
                    isAllDataSynced &= syncResult.Status == ServiceResultStatus.Success;
                }

                var serviceResult = new ServiceResult
                {
                    Status = isAllDataSynced ? ServiceResultStatus.Success : ServiceResultStatus.Failure
                };

                SyncLog($"Sync done with result {serviceResult.Status}.");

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
        /// Subclass lookup of the local copy; null makes the pair remote-only.
        /// </summary>
        protected abstract Task<T?> GetLocalEntity(IRepository<T> local, U id);

        /// <summary>
        /// A failed RetrieveById result is returned unchanged before the local store is read.
        /// </summary>
        public async Task<ServiceResult> SynchronizeEntity(IRepository<T> local, ICrud<T, U> remote, U id, SourceOfTruth sourceOfTruth, bool checkForDataLoss)
        {
            SyncLog($"Started {typeof(T).Name}, itemId: {id}, sourceOfTruth: {sourceOfTruth}.");

            try
            {
                var result = await remote.RetrieveById(id);

                if (result.Status != ServiceResultStatus.Success)
                {
                    SyncLog($"Retrieve {id} failed with result: {result.Status} / {result.Message}.");
                    return result;
                }

                var remoteEntity = result.Payload;

                var localEntity = await GetLocalEntity(local, id);

                var serviceResult = await SynchronizePair(local, remote, localEntity, remoteEntity, sourceOfTruth);

                SyncLog($"Syncing of remote {remoteEntity} and local {localEntity} done with result {serviceResult.Status}.");

                return serviceResult;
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
        /// With both copies present and differing, Server uploads local and stores the server's
        /// re-fetched copy, and any other value just updates the remote. Only local: Server deletes
        /// it locally, otherwise it is created remotely. Only remote: Server saves it locally,
        /// otherwise it is deleted remotely.
        /// </summary>
        protected virtual async Task<ServiceResult> SynchronizePair(IRepository<T> local, ICrud<T, U> remote, T? localEntity, T? remoteEntity, SourceOfTruth sourceOfTruth)
        {
            SyncLog($"Started {typeof(T).Name}, localItem: {localEntity}, remoteItem: {remoteEntity}, sourceOfTruth: {sourceOfTruth}.");

            try
            {
                if (localEntity != null)
                {
                    if (remoteEntity != null)
                    {
                        // The empty ignore list compares every property, and equal copies end as
                        // Success without any write.
                        if (remoteEntity.PropertiesEqual(localEntity, ignore: []))
                        {
                            SyncLog("Local and Remote properties are equal.");
                            return new ServiceResult { Status = ServiceResultStatus.Success };
                        }

                        // Local is not overwritten directly. It is sent with Update, the entity is
                        // read back by Id, and the server's copy is saved, so local ends up
                        // holding what the server produced from both versions.
                        if (sourceOfTruth == SourceOfTruth.Server)
                        {
                            SyncLog("Upload local entity - conflicts will be resolved on the server.");

                            var updateResult = await remote.Update(localEntity);

                            if (updateResult.Status == ServiceResultStatus.Success)
                            {
                                var updatedEntityResult = await remote.RetrieveById(localEntity.Id);

                                if (updatedEntityResult.Status == ServiceResultStatus.Success)
                                {
                                    SyncLog("Conflicts were resolved successfully. Saving item.");

                                    await local.SaveAsync(updatedEntityResult.Payload!);
                                }

                                // The re-fetch result is returned; if it failed, nothing was saved
                                // locally and its status is what the caller sees.
                                return updatedEntityResult;
                            }
                            else
                            {
                                // Offline is passed through unchanged, every other failed update
                                // status becomes Error, and the update's message is not carried
                                // over.
                                return new ServiceResult
                                {
                                    Status = updateResult.Status == ServiceResultStatus.Offline
                                        ? ServiceResultStatus.Offline
                                        : ServiceResultStatus.Error,
                                };
                            }
                        }

                        // Any source of truth other than Server pushes local to remote with no
                        // read-back.
                        SyncLog("Remote updated from Local.");

                        var serviceResult = await remote.Update(localEntity);
                        return serviceResult;
                    }

                    if (sourceOfTruth == SourceOfTruth.Server)
                    {
                        await local.DeleteAsync(localEntity);
                        SyncLog("Only local exists, remove local.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }

                    SyncLog("Only the local exists, create on remote.");
                    var createResult = await remote.Create(localEntity);
                    return createResult;
                }

                if (remoteEntity != null)
                {
                    if (sourceOfTruth == SourceOfTruth.Server)
                    {
                        await local.SaveAsync(remoteEntity);
                        SyncLog("Only remote exists, create locally.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }

                    SyncLog("Only remote exists, delete remote.");
                    var deleteResult = await remote.Delete(remoteEntity);
                    return deleteResult;
                }

                // Reached only when both entities are null.
                SyncLog($"Sync ended with result {ServiceResultStatus.Failure}.");
                return new ServiceResult { Status = ServiceResultStatus.Failure };
            }
            catch (Exception ex)
            {
                SendException(ex);
                SyncLog($"Sync failed with result {ServiceResultStatus.Error}, message: {ex.Message}.");

                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Logs with the subclass name, the caller's member name and the configured log level, and
        /// does nothing when Log is null.
        /// </summary>
        protected override void SyncLog(string message, [CallerMemberName] string? method = null)
        {
            Log?.LogDebug(GetType().Name, message, AppSettingsService.LogLevel, method);
        }
    }
}
