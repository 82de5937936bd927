/*
 * Submits content inventory sheet items online, returning a ServiceResult, or offline, returning a
 * bool. IsSyncInProgress and the SyncStateChanged event, which carries a bool, expose sync state.
 */
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IContentInventorySheetService
{
    event EventHandler<bool> SyncStateChanged;

    bool IsSyncInProgress { get; }

    Task<ServiceResult> SubmitContentInventorySheetItemsAsync(IReadOnlyCollection<ContentInventorySheetItem> contentInventories);

    Task<bool> SubmitContentInventorySheetItemsOfflineAsync(IReadOnlyCollection<ContentInventorySheetItem> contentInventories);
}
