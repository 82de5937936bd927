using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services;

public interface ISynchronizationService
{
    /// <summary>
    /// Event that is raised if the device sync completed process has succesfully finished
    /// </summary>
    event EventHandler DeviceSyncCompleted;

    /// <summary>
    /// Synchronizes all claims, including twins.
    /// </summary>
    Task<ServiceResult> SynchronizeClaims();

    /// <summary>
    /// Synchronizes all the inspection-related resources.
    /// </summary>
    Task<ServiceResult> SynchronizeClaimInspection(Guid? claimId);

    /// <summary>
    /// Synchronizes the local active trackings with the remote.
    /// </summary>
    Task<ServiceResult> SynchronizeTrackings();

    /// <summary>
    /// Syncs all items of type T, using the given side as the source of truth. By default this goes
    /// through the main device.
    /// </summary>
    Task<ServiceResult> SynchronizeCompatibleTypes<T>(SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : ISharedModel;

    /// <summary>
    /// Bulk variant that syncs all items that share the bulkId.
    /// </summary>
    Task<ServiceResult> SynchronizeCompatibleTypes<T, TId, TBulkId>(TBulkId bulkId, SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : IBulkSharedModel<TId, TBulkId>;

    Task<ServiceResult> SynchronizeEntity<T>(T entity, SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : ISharedModel;

    /// <summary>
    /// Syncs a single entity fetched by its id.
    /// </summary>
    Task<ServiceResult> SynchronizeEntity<T, U>(U id, SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : ISharedModel<U>;
    bool IsDeviceSyncInProgress { get;  }
}
