/*
 * Performs a one-way sync in which the remote side is authoritative and nothing local is ever sent
 * back. SynchronizeAll removes local items whose Id is missing from the remote list, then inserts
 * or replaces every remote item. SynchronizeItem fetches one item and either deletes the local
 * copy or saves the remote one. A failed retrieve is returned unchanged. Exceptions are reported
 * through SendException and returned as Error results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

public abstract class ServerSourceSynchronizer<T, TId> : BaseSynchronizer, IReadOnlySynchronizer<T, TId>
    where T : class, ISharedModel<TId>
{
    /// <summary>
    /// The settings service is resolved from ServiceProvider on every access rather than stored.
    /// </summary>
    protected IAppSettingsService AppSettingsService { get => ServiceProvider.GetService<IAppSettingsService>(); }

    public async Task<ServiceResult> SynchronizeAll(IRepository<T> local, IReadyOnlyClient<T, TId> remote)
    {
        SyncLog("Started");
        try
        {
            var remoteResult = await remote.RetrieveAll();
            if (remoteResult.Status != ServiceResultStatus.Success)
            {
                SyncLog($"RetrieveAll failed with result: {remoteResult.Status} / {remoteResult.Message}.");
                return remoteResult;
            }

            // A null payload or a null local list is treated as an empty list.
            var remoteItems = remoteResult.Payload ?? new List<T>();
            var localItems = await local.GetAllAsync() ?? new List<T>();

            SyncLog($"Got {remoteItems.Count} remote items and found {localItems.Count} local items");

            // Every local item is checked against all remote Ids. For example, local {1,2,3} and
            // remote {2,3} deletes only 1. The Where query is deferred, so it is evaluated when
            // DeleteAllAsync enumerates it.
            var localItemsToBeDeleted = localItems.Where(l => !remoteItems.Any(r => r.Id.Equals(l.Id)));
            await local.DeleteAllAsync(localItemsToBeDeleted);

            // Every remote item is written, unchanged ones included, after the deletions.
            await local.InsertOrReplaceAllAsync(remoteItems);

            SyncLog("Sync done successfully. (ServerSourceSynchronizer)");

            return new ServiceResult { Status = ServiceResultStatus.Success };
        }
        catch (Exception ex)
        {
            SendException(ex);
            return new ServiceResult { Status = ServiceResultStatus.Error, Message = ex.Message };
        }
    }
    public async Task<ServiceResult> SynchronizeItem(IRepository<T> local, IReadyOnlyClient<T, TId> remote, TId id)
    {
        SyncLog($"Started itemId: {id}");
        try
        {
            var remoteResult = await remote.Retrieve(id);
            if (remoteResult.Status != ServiceResultStatus.Success)
            {
                SyncLog($"Retrieve {id} failed with result: {remoteResult.Status} / {remoteResult.Message}.");
                return remoteResult;
            }

            var remoteItem = remoteResult.Payload;

            var idAsString = id.ToString();
            // The local lookup compares each item's Id against the string form of id.
            var localItem = await local.FirstOrDefaultAsync(x => x.Id.Equals(idAsString));

            SyncLog($"Got remote item: {remoteItem}\n local item: {localItem}");

            // There seems to be no item on the remote.
            // Delete locally
            if (remoteItem == null)
            {
                await local.DeleteAsync(localItem);
            }
            // If there is remote data, update local
            else
            {
                await local.SaveAsync(remoteItem);
            }

            SyncLog($"Sync {id} done successfully.");

            return new ServiceResult { Status = ServiceResultStatus.Success };
        }
        catch (Exception ex)
        {
            SendException(ex);
            // This path returns Error without a message.
            return new ServiceResult { Status = ServiceResultStatus.Error };
        }
    }
    /// <summary>
    /// Log entries are tagged with the runtime type name, so each subclass logs under its own name.
    /// </summary>
    protected override void SyncLog(string message, [CallerMemberName] string method = "?")
        => Log?.LogDebug(GetType().Name, message, AppSettingsService.LogLevel, method);
}
