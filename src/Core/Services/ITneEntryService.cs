/*
 * Declares a service for TneEntry records. It lists all entries or those for one claim unique id,
 * fetches one by id, submits from individual fields or from a whole entry, and deletes entries. It
 * raises RecordChanged and a bool SyncStateChanged event, and IsSyncInProgress exposes the current
 * state.
 */
using Lightning.MAUI.Core.Services.Events;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.MAUI.Core.Services;

public interface ITneEntryService
{
    event RecordChangedEventHandler RecordChanged;
    event EventHandler<bool> SyncStateChanged;

    bool IsSyncInProgress { get; }

    Task<IList<TneEntry>> GetAllAsync();
    /// <summary>
    /// Both submit overloads return a string.
    /// </summary>
    Task<string> SubmitTneEntryAsync(string claimUniqueId, string description, decimal amount, decimal hours, decimal quantity, DateTimeOffset transactionDate, string workCode);
    Task<string> SubmitTneEntryAsync(TneEntry tneEntry);
    Task<IList<TneEntry>> GetTneEntriesForClaim(string claimUniqueId);
    Task<TneEntry> GetByIdAsync(Guid tneEntryId);
    Task DeleteTneEntry(TneEntry tneEntry);
}
