/*
 * Mirrors a claim's content inventory logs from a remote client into two local repositories, one
 * for logs and one for their items. The sync fetches the logs and, only on success, replaces the
 * claim's local data: old items are deleted before their logs, and new items are inserted before
 * their logs, to respect the foreign key between them. The fetch stamps each log and its items
 * with a fresh shared ContentInventoryDataId, which is the key linking them locally. Fetch errors
 * come back as an Error result, while failures during the local replace are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Services.Contracts;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

internal class ContentInventoryLogService : IContentInventoryLogService
{
    #region Fields

    private readonly IClaimContentInventoryLogsServiceClient _claimContentInventoryLogsServiceClient;
    private readonly ILogger<ContentInventorySheetService> _logger;
    private readonly IRepository<ContentInventoryLog> _contentInventoryLogRepository;
    private readonly IRepository<ContentInventoryLogItem> _contentInventoryLogItemRepository;

    #endregion

    #region Constructor

    public ContentInventoryLogService(IClaimContentInventoryLogsServiceClient claimContentInventoryLogsServiceClient,
        ILogger<ContentInventorySheetService> logger,
        IRepository<ContentInventoryLog> contentInventoryLogRepository,
        IRepository<ContentInventoryLogItem> contentInventoryLogItemRepository)
    {
        logger.LogDebug("ContentInventoryLogService: Creating");
        _claimContentInventoryLogsServiceClient = claimContentInventoryLogsServiceClient;
        _logger = logger;
        _contentInventoryLogRepository = contentInventoryLogRepository;
        _contentInventoryLogItemRepository = contentInventoryLogItemRepository;
    }

    #endregion

    #region Interface Implementation

    /// <summary>
    /// Returns false when the fetch does not succeed, leaving local rows untouched; returns true
    /// once the old rows are deleted and the new ones inserted.
    /// </summary>
    public async Task<bool> SyncContentInventoryLogsAsync(Guid claimId)
    {
        _logger.LogInformation($"{nameof(SyncContentInventoryLogsAsync)}: {nameof(claimId)} = {claimId}");

        try
        {
            var result = await FetchContentInventoryLogsAsync(claimId);
            if (result.Status != Shared.Enums.ServiceResultStatus.Success)
            {
                return false;
            }

            await DeleteLocalContentInventoryLogsAsync(claimId);
            await InsertLocalContentInventoryLogsAsync(result.Payload);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(SyncContentInventoryLogsAsync)}: Error while syncing content inventory logs for {nameof(claimId)} = {claimId}");
            throw;
        }
    }


    public async Task<Shared.Models.ServiceResult<IReadOnlyCollection<ContentInventoryLog>>> FetchContentInventoryLogsAsync(Guid claimId)
    {
        _logger.LogInformation($"{nameof(FetchContentInventoryLogsAsync)}: {nameof(claimId)} = {claimId}");

        try
        {
            var result = await _claimContentInventoryLogsServiceClient.GetContentInventoryLogsAsync(claimId);

            // Each fetch gives every log a new Guid shared with its items; for example, two logs
            // with three items each produce two Guids, each carried by three items.
            foreach (var log in result.Payload)
            {
                var contentInventoryDataId = Guid.NewGuid();
                log.ContentInventoryDataId = contentInventoryDataId;

                foreach (var item in log.ContentInventories)
                {
                    item.ContentInventoryDataId = contentInventoryDataId;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // Client failures become an Error result, so SyncContentInventoryLogsAsync returns
            // false for them rather than throwing.
            _logger.LogError(ex, "ContentInventorySheetService: Unable to retrieve content inventory logs");
            return Shared.Models.ServiceResult.Error<IReadOnlyCollection<ContentInventoryLog>>(ex.Message);
        }
    }

    #endregion

    #region Private Methods
    private async Task InsertLocalContentInventoryLogsAsync(IReadOnlyCollection<ContentInventoryLog> contentInventoryLogs)
    {
        // save log items first because of FK constraint
        var contentInventoryLogItems = contentInventoryLogs.SelectMany(log => log.ContentInventories).ToList();

        foreach (var item in contentInventoryLogItems)
        {
            // Items get fresh ids on every sync, since the previous rows for the claim were
            // deleted first.
            item.Id = Guid.NewGuid();
        }

        await _contentInventoryLogItemRepository.InsertAllAsync(contentInventoryLogItems);
        await _contentInventoryLogRepository.InsertAllAsync(contentInventoryLogs);
    }

    private async Task DeleteLocalContentInventoryLogsAsync(Guid claimId)
    {
        // delete log items first because of FK constraint
        var localContentInventoryLogs = await _contentInventoryLogRepository.WhereAsync(log => log.ClaimId == claimId);
        // The stored ContentInventoryDataId values link logs to items; a claim with no local logs
        // gives an empty list, so no items match and nothing is deleted.
        var contentInventoryDataIds = localContentInventoryLogs.Select(log => log.ContentInventoryDataId).ToList();
        var items = await _contentInventoryLogItemRepository.WhereAsync(item => contentInventoryDataIds.Contains(item.ContentInventoryDataId));

        await _contentInventoryLogItemRepository.DeleteAllAsync(items);
        await _contentInventoryLogRepository.DeleteAllAsync(localContentInventoryLogs);
    }

    #endregion
}
