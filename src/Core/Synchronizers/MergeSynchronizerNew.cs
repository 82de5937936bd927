/*
 * Reconciles items of type T between a local repository and a remote CRUD client. SynchronizeAll
 * pairs every local item with the remote item of equal Id, then adds each unmatched remote item as
 * a pair with no local side. SynchronizeEntity builds a single pair for one id through the
 * subclass's GetLocalEntity. Both hand their pairs to SynchronizePair, which picks an action from
 * which sides exist and from the SourceOfTruth. With Server, remote state is copied into the local
 * store; otherwise local state is pushed to the remote. Exceptions are reported through
 * SendException and returned as Error results instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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

namespace Lightning.MAUI.Core.Synchronizers;

/// <summary>
/// T is constrained to a reference type so that null can mark a side of a pair as missing; items
/// are matched by calling Equals on their Id of type U.
/// </summary>
public abstract class MergeSynchronizerNew<T, U> : BaseSynchronizer, ISynchronizerNew<T, U>
    where T : class, ISharedModel<U>
{
    /// <summary>
    /// This synchronizes all data items in the specified <paramref name="local"/> repository with the <paramref name="remote"/> server. 
    /// </summary>
    /// <param name="local">The local repository for the data of <typeparamref name="T"/>.</param>
    /// <param name="remote">The remote client for the data of <typeparamref name="T"/>.</param>
    /// <param name="sourceOfTruth">Specifies the preferred source of truth.</param>
    public async Task<ServiceResult> SynchronizeAll(IRepository<T> local, Lightning.MAUI.Core.Services.Contracts.ICrudNew<T, U> remote, SourceOfTruth sourceOfTruth, bool checkForDataLoss)
    {
        SyncLog($"Started {typeof(T).Name}, sourceOfTruth: {sourceOfTruth}.");
        try
        {
            // A non-success retrieve result is returned to the caller as it is, and local data is
            // left untouched.
            var remoteResult = await remote.Retrieve(default);
            if (remoteResult.Status != ServiceResultStatus.Success)
            {
                SyncLog($"Retrieve failed with result: {remoteResult.Status} / {remoteResult.Message}.");
                return remoteResult;
            }
            var remoteData = remoteResult.Payload;

            var localData = await local.GetAllAsync();

            var syncPairs = new List<Tuple<T, T>>();

            SyncLog($"Got {remoteData.Count} remote items and found {localData?.Count} local items");

            // Each local item is paired with the first remote item that has an equal Id, or with
            // null if there is none. Each matched remote item is removed from remoteData, so only
            // remote-only items are left afterwards. For example, local Ids {1,2} and remote Ids
            // {2,3} give the pairs (1,null) and (2,2), and remoteData ends as {3}.
            foreach (var localItem in localData)
            {
                var remoteItem = remoteData.FirstOrDefault(x => x.Id.Equals(localItem.Id));

                syncPairs.Add(new Tuple<T, T>(localItem, remoteItem));

                if (remoteItem != null)
                {
                    remoteData.Remove(remoteItem);
                }
            }
            // At this point the count equals the number of local items; the remote-only pairs are
            // appended on the next line.
            SyncLog($"Found {syncPairs.Count} pairs to sync");

            // Each remaining remote item becomes a pair whose local side is null.
            syncPairs.AddRange(remoteData.Select(x => new Tuple<T, T>(null, x)));

            var isAllDataSynced = true;
            // Every pair is attempted even after an earlier one fails. A single non-success result
            // makes the overall status Failure but does not stop the loop.
            foreach (var pair in syncPairs)
            {
                var syncResult = await SynchronizePair(local, remote, pair.Item1, pair.Item2, sourceOfTruth);

                // Log anything but success.
                if (syncResult.Status != ServiceResultStatus.Success)
                {
                    SyncLog($"Syncing of {pair.Item1} and {pair.Item2} failed.");
                }

                // If syncResult is not success logic AND it with false
                isAllDataSynced &= syncResult.Status == ServiceResultStatus.Success;
            }

            var result = new ServiceResult { Status = isAllDataSynced ? ServiceResultStatus.Success : ServiceResultStatus.Failure };

            SyncLog($"Sync done with result {result.Status}.");

            return result;
        }
        catch (Exception ex)
        {
            // Any exception thrown while retrieving or pairing ends the whole run with an Error
            // result that carries the exception message.
            SendException(ex);
            SyncLog($"Sync failed with result {ServiceResultStatus.Error}, message: {ex.Message}.");
            return new ServiceResult { Status = ServiceResultStatus.Error, Message = ex.Message };
        }
    }

    /// <summary>
    /// Synchronizes with remote/local data, using <see cref="SynchronizePair"/>
    /// </summary>
    public async Task<ServiceResult> SynchronizeEntity(IRepository<T> local, ICrudNew<T, U> remote, U id, SourceOfTruth sourceOfTruth, bool checkForDataLoss)
    {
        SyncLog($"Started {typeof(T).Name}, itemId: {id}, sourceOfTruth: {sourceOfTruth}.");
        try
        {
            // The single-item path fetches only the requested id; a failed retrieve is passed back
            // unchanged.
            var remoteResult = await remote.RetrieveById(id, default);
            if (remoteResult.Status != ServiceResultStatus.Success)
            {
                SyncLog($"Retrieve {id} failed with result: {remoteResult.Status} / {remoteResult.Message}.");
                return remoteResult;
            }
            var remoteEntity = remoteResult.Payload;

            // A null from GetLocalEntity means the item is absent locally, and SynchronizePair
            // treats it that way.
            var localEntity = await GetLocalEntity(local, id);

            // If both sides are null, SynchronizePair returns Failure.
            var result = await SynchronizePair(local, remote, localEntity, remoteEntity, sourceOfTruth);

            SyncLog($"Syncing of remote {remoteEntity} and local {localEntity} done with result {result.Status}.");

            return result;
        }
        catch (Exception ex)
        {
            SendException(ex);
            SyncLog($"Sync failed with result {ServiceResultStatus.Error}, message: {ex.Message}.");
            return new ServiceResult { Status = ServiceResultStatus.Error, Message = ex.Message };
        }
    }

    /// <summary>
    /// Subclasses supply the local lookup for one id and return null when no local item exists.
    /// </summary>
    protected abstract Task<T> GetLocalEntity(IRepository<T> local, U id);

    /// <summary>
    /// Supplies the names of properties that the equality check skips; this default passes null on
    /// to ClassHelper.PropertiesEqual.
    /// </summary>
    protected virtual string[] GetIgnoreFields(T localEntity, T remoteEntity)
    {
        return null;
    }
#pragma warning disable MA0151

    /// <summary>
    /// The settings service is resolved from ServiceProvider on every access rather than stored.
    /// </summary>
    protected IAppSettingsService AppSettingsService { get => ServiceProvider.GetService<IAppSettingsService>(); }
    /// <summary>
    /// Decision table: if both sides exist and are equal, nothing is written. If both exist and
    /// differ, Server saves the remote item locally, while any other source updates the remote with
    /// the local item. If only the local item exists, Server deletes it locally, otherwise it is
    /// created remotely. If only the remote item exists, Server saves it locally, otherwise it is
    /// deleted remotely.
    /// </summary>
    protected virtual async Task<ServiceResult> SynchronizePair(
        IRepository<T> local,
        ICrudNew<T, U> remote,
        T localEntity,
        T remoteEntity,
        SourceOfTruth sourceOfTruth
    )
    {
        SyncLog($"Started {typeof(T).Name}, localItem: {localEntity}, remoteItem: {remoteEntity}, sourceOfTruth: {sourceOfTruth}.");
        try
        {
            if (localEntity != null)
            {
                if (remoteEntity != null)
                {
                    // Public instance properties are compared, minus any names from
                    // GetIgnoreFields; a match returns Success without any write.
                    if (ClassHelper.PropertiesEqual(remoteEntity, localEntity, BindingFlags.Instance | BindingFlags.Public, GetIgnoreFields(localEntity, remoteEntity)))
                    {
                        SyncLog("Local and Remote properties are equal.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }
                    if (sourceOfTruth == SourceOfTruth.Server)
                    {
                        await local.SaveAsync(remoteEntity);
                        SyncLog("Local saved data from Remote.");
                        return new ServiceResult { Status = ServiceResultStatus.Success };
                    }

                    // The remote call's own result is returned, so a failed update surfaces as
                    // that result's status.
                    SyncLog("Remote updated from Local.");
                    return await remote.Update(localEntity);
                }

                // With the server as source of truth, a local-only item is taken to have been
                // deleted on the server.
                if (sourceOfTruth == SourceOfTruth.Server)
                {
                    SyncLog("Only the local exists, Deleting local. (Assuming item deleted on server)");
                    await local.DeleteAsync(localEntity);
                    return new ServiceResult { Status = ServiceResultStatus.Success };
                }
                SyncLog("Only the local exists, create on remote.");
                return await remote.Create(localEntity);
            }

            // Reached only when the local side is null.
            if (remoteEntity != null)
            {
                if (sourceOfTruth == SourceOfTruth.Server)
                {
                    SyncLog("Only remote exists, create locally.");
                    await local.SaveAsync(remoteEntity);
                    return new ServiceResult { Status = ServiceResultStatus.Success };
                }
                SyncLog("Only remote exists, delete remote.");
                return await remote.Delete(remoteEntity);
            }

            // Neither side exists, so there is nothing to reconcile.
            SyncLog($"Sync ended with result {ServiceResultStatus.Failure}.");
            return new ServiceResult { Status = ServiceResultStatus.Failure };
        }
        catch (Exception ex)
        {
            SendException(ex);
            SyncLog($"Sync failed with result {ServiceResultStatus.Error}, message: {ex.Message}.");
            return new ServiceResult { Status = ServiceResultStatus.Error, Message = ex.Message };
        }
    }

    /// <summary>
    /// Log entries are tagged with this class's name, and the log level is read from the settings
    /// service on each call.
    /// </summary>
    protected override void SyncLog(string message, [CallerMemberName] string method = null)
        => Log?.LogDebug(nameof(MergeSynchronizerNew<T, U>), message, AppSettingsService.LogLevel, method);
}
