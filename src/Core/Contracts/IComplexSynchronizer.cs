/*
 * Contract for a parameterless full sync that exposes its in-progress state and raises an event
 * when that state changes.
 */
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Contracts
{
    public interface IComplexSynchronizer
    {
        bool IsSyncInProgress { get; }

        event EventHandler<bool> SyncStateChanged;

        Task<ServiceResult> SynchronizeAll();
    }
}
