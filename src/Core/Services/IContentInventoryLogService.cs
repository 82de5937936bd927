/*
 * Per-claim content inventory logs: sync returns a bool, and fetch returns a ServiceResult
 * wrapping a read-only collection.
 */
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IContentInventoryLogService
{
    Task<bool> SyncContentInventoryLogsAsync(Guid claimId);

    Task<ServiceResult<IReadOnlyCollection<ContentInventoryLog>>> FetchContentInventoryLogsAsync(Guid claimId);
}
