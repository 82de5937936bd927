/*
 * Synchronizes local repositories with server clients for shared model types, choosing a
 * synchronizer, client and repository for each model type at run time through reflection and the
 * service provider. Every public entry point runs through ConcurrentSyncOperation, so only one
 * synchronization runs at a time across all instances, and any exception becomes an Error result.
 * A qualifying user-session update starts a device sync on the thread pool, which runs MainSync
 * under a second lock and asks the user what to do when a potential data loss is reported. A
 * non-main device is made main once its read-only data, trackings and claim inspections all sync
 * successfully. The private Sync methods take no lock themselves and only run inside
 * ConcurrentSyncOperation.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Helpers;
using ApplicationResources = Lightning.MAUI.Resources.AppResources;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services.Models;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace Lightning.MAUI.Core.Services;

public class SynchronizationService : ISynchronizationService
{
    /// <summary>
    /// Static, so it is shared by every instance and at most one ConcurrentSyncOperation body runs
    /// at a time in the process. It is not reentrant: code already inside it that awaited a public
    /// Synchronize method would wait on itself forever.
    /// </summary>
    private static readonly SemaphoreSlim _SyncSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Also static. It serializes SyncDevice runs and is taken before _SyncSemaphore, so a device
    /// sync holds both locks while MainSync runs.
    /// </summary>
    private static readonly SemaphoreSlim _DeviceSyncSemaphore = new SemaphoreSlim(1, 1);

    private readonly IDialogService _DialogService;
    private readonly IServiceProvider _serviceProvider;
    private readonly IAppInsightsService _appInsightsService;
    private readonly IAuthenticationService _AuthService;
    private readonly ILogger<SynchronizationService> _Log;

    /// <summary>
    /// Counts device sync triggers and is incremented before the lock is taken; it is only written
    /// to the log.
    /// </summary>
    private uint _synchCounter;
    /// <summary>
    /// Set by SyncDevice only while it holds _DeviceSyncSemaphore, and read through
    /// IsDeviceSyncInProgress.
    /// </summary>
    private bool _isDevicSyncInProgress;

    /// <summary>
    /// Raised at the end of every SyncDevice run, whether it succeeded, failed or threw, after the
    /// in-progress flag is cleared and the device lock is released.
    /// </summary>
    public event EventHandler? DeviceSyncCompleted;

    /// <summary>
    /// Starts a device sync only for an authenticated, connected session that is not deleted and
    /// not force-logged-out, and whose user and device are both Active; any other update is
    /// ignored.
    /// </summary>
    private async void OnUserSessionUpdated(object? sender, UserSessionEventArgs e)
    {
        using var _ = _Log.LogInOut(e.ToString);
        if (!e.Authenticated || e.ForceLogout || !e.Connected || e.Deleted ||
            e.UserSession.UserStatus != UserStatus.Active ||
            e.UserSession.DeviceStatus != DeviceStatus.Active)
        {
            return;
        }

        _Log.LogDebug("OnUserSessionUpdated: Start device sync.");
        // Task.Run moves all of SyncDevice, including its synchronous start, onto the thread pool
        // instead of the thread that raised the event.
        await Task.Run(() => SyncDevice(e.UserSession.IsMainDevice, e.FromLogin));
    }

    public SynchronizationService(IDialogService dialogService,
                                  IServiceProvider serviceProvider,
                                  IAppInsightsService appInsightsService,
                                  IAuthenticationService authService,
                                  ILogger<SynchronizationService> logProvider)
    {
        _Log = logProvider;
        _DialogService = dialogService;
        _serviceProvider = serviceProvider;
        _appInsightsService = appInsightsService;
        _AuthService = authService;

        // Session updates start device syncs from the moment the service is constructed; no
        // separate start call is needed.
        _AuthService.UserSessionUpdated += OnUserSessionUpdated;
    }

    ~SynchronizationService()
    {
        _AuthService.UserSessionUpdated -= OnUserSessionUpdated;
    }

    public Task<ServiceResult> SynchronizeClaims()
    {
        // Claims keep the server as source of truth because useMainDevice is false, so
        // RunSynchronizer does not replace it with the device role. Every creatable type
        // assignable to IClaimModel gets its SynchronizeAll call.
        return SynchronizeCompatibleTypes<IClaimModel>(SourceOfTruth.Server, false);
    }

    public Task<ServiceResult> SynchronizeClaimInspection(Guid? claimId)
    {
        // A null claimId becomes Guid.Empty, the same bulk id MainSync passes, and it reaches each
        // synchronizer's SynchronizeItems. Because useMainDevice defaults to true, the Mobile
        // passed here is replaced by the device role.
        return SynchronizeCompatibleTypes<IClaimInspectionModel, Guid?, Guid>(claimId.GetValueOrDefault(), SourceOfTruth.Mobile);
    }

    public Task<ServiceResult> SynchronizeTrackings()
    {
        // Mobile is passed, but with useMainDevice defaulting to true, RunSynchronizer uses Mobile
        // on the main device and Server on any other.
        return SynchronizeCompatibleTypes<ITrackingModel>(SourceOfTruth.Mobile);
    }

    public Task<ServiceResult> SynchronizeEntity<T>(T entity, SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : ISharedModel
    {
        // The id is read from the entity by reflection. An entity type without a shared-model id
        // type gives Failure without calling any synchronizer.
        return ConcurrentSyncOperation(() => SyncEntity(entity, sourceOfTruth, useMainDevice));
    }

    public Task<ServiceResult> SynchronizeEntity<T, U>(U id, SourceOfTruth sourceOfTruth, bool useMainDevice = true)
        where T : ISharedModel<U>
    {
        return ConcurrentSyncOperation(() => SyncEntity<T, U>(id, sourceOfTruth, useMainDevice));
    }

    public Task<ServiceResult> SynchronizeCompatibleTypes<T>(SourceOfTruth sourceOfTruth, bool useMainDevice = true) where T : ISharedModel
    {
        return ConcurrentSyncOperation(() => SyncCompatibleTypes<T>(sourceOfTruth, useMainDevice, false));
    }

    public Task<ServiceResult> SynchronizeCompatibleTypes<T, TId, TBulkId>(TBulkId bulkId, SourceOfTruth sourceOfTruth, bool useMainDevice = true)
        where T : IBulkSharedModel<TId, TBulkId>
    {
        return ConcurrentSyncOperation(() => SyncCompatibleTypes<T, TId, TBulkId>(bulkId, sourceOfTruth, useMainDevice, false));
    }

    /// <summary>
    /// Reflects only device syncs started by session updates, not calls made through the public
    /// Synchronize methods.
    /// </summary>
    public bool IsDeviceSyncInProgress => _isDevicSyncInProgress;

    private Task<ServiceResult> SyncEntity<T>(T entity, SourceOfTruth sourceOfTruth, bool useMainDevice) where T : ISharedModel
    {
        using var _ = _Log.LogInOut();

        var id = GetId(entity);
        if (id == null)
        {
            return Task.FromResult(new ServiceResult { Status = ServiceResultStatus.Failure });
        }

        // runAll false selects the single-item method. If no synchronizer, client or repository is
        // registered for T, RunSynchronizer returns null, and awaiting that null in
        // ConcurrentSyncOperation throws, which is returned there as an Error result.
        return RunSynchronizer(typeof(T), false, id, sourceOfTruth, useMainDevice, false)!;
    }

    private Task<ServiceResult> SyncEntity<T, U>(U id, SourceOfTruth sourceOfTruth, bool useMainDevice) where T : ISharedModel<U>
    {
        using var _ = _Log.LogInOut();

        return RunSynchronizer(typeof(T), false, id, sourceOfTruth, useMainDevice, false)!;
    }

    private async Task<ServiceResult> SyncCompatibleTypes<T>(SourceOfTruth sourceOfTruth, bool useMainDevice, bool checkForDataLoss) where T : ISharedModel
    {
        using var _ = _Log.LogInOut(() => $"{typeof(T).Name} - Starting! {Enum.GetName(typeof(SourceOfTruth), sourceOfTruth)} is source of truth");

        // Every creatable type assignable to T is synced, sorted by its own SyncrhonizeOrder
        // attribute; types without one sort as Unspecified. The attribute is read with inherit
        // false, so an order set on a base class is ignored.
        var types =  typeof(T).AssignableTypes(AssignableType.Creatable)
                        .OrderBy(s => s.GetCustomAttribute<SyncrhonizeOrderAttribute>(false)?.SynchronizeOrder ?? SyncrhonizeOrder.Unspecified).ToList();

        // Select with ToList invokes every synchronizer right away in sorted order, and the tasks
        // are then awaited together. The order therefore decides only which call starts first;
        // calls can still overlap. Types whose services can't be resolved yield null and are
        // dropped here, counting as neither success nor failure.
        var synchronizeTasks = types.Select(type => RunSynchronizer(type, true, null, sourceOfTruth, useMainDevice, checkForDataLoss)!)
            .Where(task => task != null)
            .ToList();

        // If no tasks remain, WhenAll on the empty list completes at once and the method returns
        // Success.
        var results = await Task.WhenAll(synchronizeTasks);

        // Returns the first non-success in sort order, so with two failures the earlier type's
        // result wins and the later one is not reported.
        var nonSuccesfulSync = results.FirstOrDefault(result => result.Status != ServiceResultStatus.Success);

        return nonSuccesfulSync ?? new ServiceResult { Status = ServiceResultStatus.Success };
    }

    private async Task<ServiceResult> SyncCompatibleTypes<T, TId, TBulkId>(TBulkId bulkId, SourceOfTruth sourceOfTruth, bool useMainDevice, bool checkForDataLoss) where T : IBulkSharedModel<TId, TBulkId>
    {
        using var _ = _Log.LogInOut(() => $"{typeof(T).Name} - Starting!" +
                                               $" Bulk id is {bulkId}" +
                                               $" {Enum.GetName(typeof(SourceOfTruth), sourceOfTruth)} is source of truth");

        IList<Type> types = typeof(T).AssignableTypes(AssignableType.Creatable);

        types = types.OrderBy(s => s.GetCustomAttribute<SyncrhonizeOrderAttribute>(false)?.SynchronizeOrder ?? SyncrhonizeOrder.Unspecified).ToList();

        // Same as the non-bulk version, except that runAll is null, so each type's
        // SynchronizeItems receives bulkId instead of syncing every item.
        var synchronizeTasks = types.Select(type => RunSynchronizer(type, null, bulkId, sourceOfTruth, useMainDevice, checkForDataLoss)!)
            .Where(task => task != null)
            .ToList();

        var results = await Task.WhenAll(synchronizeTasks);

        var nonSuccesfulSync = results.FirstOrDefault(result => result.Status != ServiceResultStatus.Success);

        return nonSuccesfulSync ?? new ServiceResult { Status = ServiceResultStatus.Success };
    }

    /// <summary>
    /// Returns null when the type has no id type or when any of its three services can't be
    /// resolved. Callers either filter that null out or await it.
    /// </summary>
    private Task<ServiceResult>? RunSynchronizer(Type type, bool? runAll, object? id, SourceOfTruth sourceOfTruth, bool useMainDevice, bool checkForDataLoss)
    {
        using var _ = _Log.LogInOut();

        // idType is the first generic argument of the type's ISharedModel or IBulkSharedModel
        // interface.
        Type? idType = GetIdType(type);
        if (idType == null)
        {
            _Log.LogError("Could not find IdType: " + type.FullName);
            return null;
        }

        // The marker interfaces are checked in a fixed order: bulk CRUD, then CRUD, then ICrudNew,
        // then read-only, else the plain synchronizer. A type that carries several markers takes
        // the first branch that matches.
        bool interfaceCrudNew = type.GetInterfaces().Contains(typeof(ICrudNew));
        bool interfaceCrudModel = type.GetInterfaces().Contains(typeof(ICrudModel));
        bool interfaceBulkCrudModel = type.GetInterfaces().Contains(typeof(IBulkCrudModel));
        bool interfaceReadOnlyModel = type.GetInterfaces().Contains(typeof(IReadOnlyModel));

        Type synchronizerType;
        Type clientType;

        // The repository type is the same for every branch: IRepository of the model type.
        Type repoType = typeof(IRepository<>).MakeGenericType(type);
        if (interfaceBulkCrudModel)
        {
            // Bulk models need a second generic argument, the bulk id. An ISharedModel has only
            // one argument, so this yields null and the type is skipped.
            Type? bulkIdType = GetIdType(type, 1);

            if (bulkIdType == null)
            {
                _Log.LogError("Could not find BulkIdType: " + type.FullName);
                return null;
            }

            synchronizerType = typeof(IBulkCrudSynchronizer<,,>).MakeGenericType(type, idType, bulkIdType);
            clientType = typeof(IBulkCrudClient<,,>).MakeGenericType(type, idType, bulkIdType);
        }
        else if (interfaceCrudModel)
        {
            synchronizerType = typeof(ICrudSynchronizer<,>).MakeGenericType(type, idType);
            clientType = typeof(ICrudClient<,>).MakeGenericType(type, idType);
        }
        else if (interfaceCrudNew)
        {
            synchronizerType = typeof(ISynchronizerNew<,>).MakeGenericType(type, idType);
            clientType = typeof(ICrudNew<,>).MakeGenericType(type, idType);
        }
        else if (interfaceReadOnlyModel)
        {
            synchronizerType = typeof(IReadOnlySynchronizer<,>).MakeGenericType(type, idType);
            clientType = typeof(IReadyOnlyClient<,>).MakeGenericType(type, idType);
        }
        else
        {
            synchronizerType = typeof(ISynchronizer<,>).MakeGenericType(type, idType);
            clientType = typeof(ICrud<,>).MakeGenericType(type, idType);
        }

        // Resolution errors are swallowed below, so a throw from any GetService leaves the
        // remaining services null and the type is skipped as if it were unregistered.
        var synchronizer = default(object?);
        var client = default(object?);
        var repo = default(object?);
        try
        {
            synchronizer = _serviceProvider.GetService(synchronizerType);
            client = _serviceProvider.GetService(clientType);
            repo = _serviceProvider.GetService(repoType);
        }
        catch
        {
            // Failsafe for missing modules (dated files)
        }

        if (synchronizer == null || client == null || repo == null)
        {
            return null;
        }

        // With useMainDevice, this device's role overrides the caller's source of truth: the main
        // device gets Mobile and any other device gets Server.
        if (useMainDevice)
        {
            sourceOfTruth = _AuthService.IsMainDevice ? SourceOfTruth.Mobile : SourceOfTruth.Server;
        }

        MethodInfo? method;
        object?[] args;
        // runAll picks the method: null means a bulk sync by id, true a sync of all items, false a
        // single item by id. Methods are looked up by name on the runtime synchronizer type, so
        // the names must match the synchronizer methods exactly.
        if (runAll == null)
        {
            method = synchronizer.GetType().GetMethod("SynchronizeItems");
            // Read-only synchronizers take only the repository, client and id; they receive no
            // source of truth or data-loss flag.
            args = interfaceReadOnlyModel ? new object?[] { repo, client, id } :
                                            new object?[] { repo, client, id, sourceOfTruth, checkForDataLoss };
        }
        else if (runAll.Value)
        {
            method = synchronizer.GetType().GetMethod("SynchronizeAll");
            args = interfaceReadOnlyModel ? new object?[] { repo, client } :
                                            new object?[] { repo, client, sourceOfTruth, checkForDataLoss };
        }
        else
        {
            // A single item calls SynchronizeItem for bulk CRUD, CRUD and read-only types, and
            // SynchronizeEntity for ICrudNew and plain synchronizers.
            var methodName = interfaceCrudModel || interfaceBulkCrudModel || interfaceReadOnlyModel ?
                                            "SynchronizeItem" :
                                            "SynchronizeEntity";

            method = synchronizer.GetType().GetMethod(methodName);
            args = interfaceReadOnlyModel ? new object?[] { repo, client, id } :
                                            new object?[] { repo, client, id, sourceOfTruth, checkForDataLoss };
        }

        // The as cast yields null if the invoked method returns anything other than
        // Task<ServiceResult>. An exception thrown synchronously by the invoked method arrives
        // wrapped in a TargetInvocationException.
        return method!.Invoke(synchronizer, args) as Task<ServiceResult>;
    }

    /// <summary>
    /// Any exception from the operation or its task is logged, recorded in App Insights and
    /// returned as an Error result carrying the message, so callers receive a result rather than an
    /// exception.
    /// </summary>
    private async Task<ServiceResult> ConcurrentSyncOperation(Func<Task<ServiceResult>> syncOperation)
    {
        try
        {
            // WaitAsync has no timeout, so a second sync waits until the running one releases the
            // lock, however long that takes.
            await _SyncSemaphore.WaitAsync();
            return await syncOperation.Invoke();
        }
        catch (Exception ex)
        {
            _appInsightsService.RecordException(ex, $"ConcurrentSyncOperation exception {ex.Message}");
            _Log.LogException("SynchronizationService", "Concurrent sync failed.", ex);

            return new ServiceResult { Status = ServiceResultStatus.Error, Message = ex.Message };
        }
        finally
        {
            // Released in finally, so a failing operation does not block later syncs.
            _SyncSemaphore.Release();
        }
    }

    /// <summary>
    /// Reads the public Id property of the static type T by reflection. Returns null when T has no
    /// shared-model id type.
    /// </summary>
    private object? GetId<T>(T entity) where T : ISharedModel
    {
        Type? idType = GetIdType(typeof(T));
        if (idType == null)
        {
            return null;
        }

        var idProperty = typeof(T).GetProperty("Id")!;
        return idProperty.GetMethod!.Invoke(entity, new object[] { });
    }

    /// <summary>
    /// argumentOrder picks the generic argument: 0 for the id and 1 for the bulk id. For a model
    /// implementing IBulkSharedModel&lt;Guid?, Guid&gt;, 0 gives Guid? and 1 gives Guid. For
    /// ISharedModel&lt;Guid&gt;, 1 finds no interface with two arguments and returns null.
    /// </summary>
    private Type? GetIdType(Type type, int argumentOrder = 0)
    {
        // The first matching interface wins, so a type implementing both kinds uses whichever one
        // GetInterfaces lists first.
        Type? interfaceType = type.GetInterfaces().FirstOrDefault(interfaceType =>
            interfaceType.IsGenericType && interfaceType.GenericTypeArguments.Length >= argumentOrder + 1 &&
            (interfaceType.GetGenericTypeDefinition() == typeof(IBulkSharedModel<,>) ||
             interfaceType.GetGenericTypeDefinition() == typeof(ISharedModel<>)));
        if (interfaceType == null)
        {
            return null;
        }

        Type[] interfaceGenericTypes = interfaceType.GetGenericArguments();
        return interfaceGenericTypes[argumentOrder];
    }

    /// <summary>
    /// Runs one device sync at a time. Triggers queued on the lock run one after another, each with
    /// its own isMainDevice and fromLogin values.
    /// </summary>
    private async Task SyncDevice(bool isMainDevice, bool fromLogin)
    {
        _synchCounter++;

        _Log.LogInformation($"{nameof(SyncDevice)}: Sync triggered - isMainDevice: {isMainDevice}, fromLogin: {fromLogin}, syncCounter: {_synchCounter}");

        // Holds the MainSync result, which is checked for the failure alert after the finally
        // block.
        var mainDeviceSyncResult = new ServiceResult();

        try
        {
            await _DeviceSyncSemaphore.WaitAsync();
            _isDevicSyncInProgress = true;

            if (!isMainDevice)
            {
                _Log.LogDebug("Device not main device... Loading Spinner started");
            }

            // This source of truth is only logged; MainSync derives its own from isMainDevice.
            var sourceOfTruth = isMainDevice ? SourceOfTruth.Mobile : SourceOfTruth.Server;
            _Log.LogDebug($"{nameof(SyncDevice)}: Start syncing - {Enum.GetName(typeof(SourceOfTruth), sourceOfTruth)} is source of truth");

            // MainSync also takes _SyncSemaphore through ConcurrentSyncOperation, so it waits for
            // any sync already started through the public methods.
            mainDeviceSyncResult = await ConcurrentSyncOperation(() => MainSync(isMainDevice, fromLogin));
        }
        catch (Exception ex)
        {
            // ConcurrentSyncOperation turns MainSync's own exceptions into an Error result, so
            // only failures outside it reach this handler.
            _Log.LogError(ex, $"{nameof(SyncDevice)}: Sync failed");
            _appInsightsService.RecordException(ex, $"{nameof(SyncDevice)} exception: {ex}");
        }
        finally
        {
            _Log.LogInformation($"{nameof(SyncDevice)}: Sync done - isMainDevice: {isMainDevice}, fromLogin: {fromLogin}, syncCounter: {_synchCounter}");

            // Cleared before the lock is released and the event is raised, so DeviceSyncCompleted
            // handlers already see IsDeviceSyncInProgress as false.
            _isDevicSyncInProgress = false;
            _DeviceSyncSemaphore.Release();

            DeviceSyncCompleted?.Invoke(this, new EventArgs());
        }

        // The alert comes after the lock is released and the event is raised, so another device
        // sync can start while the alert is open.
        if (mainDeviceSyncResult.Status != ServiceResultStatus.Success)
        {
            _Log.LogDebug($"{nameof(SyncDevice)} not successful, Status: {mainDeviceSyncResult.Status}");
            await _DialogService.AlertAsync(ApplicationResources.MainSyncFailedMessage, "", ApplicationResources.Ok);
        }
    }

    /// <summary>
    /// Returns early on the main device. Only other devices sync trackings and claim inspections
    /// and can become main.
    /// </summary>
    private async Task<ServiceResult> MainSync(bool isMainDevice, bool fromLogin)
    {
        _Log.LogDebug($"MainSync method - isMainDevice: {isMainDevice} fromLogin: {fromLogin}");

        // Starts true so the first pass reports a possible data loss. It is set false once the
        // user has answered a prompt, so the inspection sync then runs without the check.
        bool checkForDataLoss = true;

        var sourceOfTruth = isMainDevice ? SourceOfTruth.Mobile : SourceOfTruth.Server;
        var readOnlyResult = new ServiceResult { Status = ServiceResultStatus.Success };

        // The non-short-circuit | gives the same result as || here. The read-only pass runs on a
        // non-main device or right after login. For example, a main device not coming from login
        // skips it and returns Success at once.
        if (!isMainDevice | fromLogin)
        {
            // useMainDevice is false, so the source of truth derived above is used as it is, not
            // replaced by the device role.
            readOnlyResult = await SyncCompatibleTypes<IReadOnlyModel>(sourceOfTruth, false, true);

            if (readOnlyResult?.Status == ServiceResultStatus.PotentialDataLoss)
            {
                _Log.LogDebug("DataLoss Popup, waiting on user input");

                // The prompt is shown on the main thread because this code runs on the thread-pool
                // thread started by Task.Run.
                var userAnswer = await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var userAnswer = await _DialogService.GetConfirmationResultAsync(
                        ApplicationResources.PotentialDataLossMessage,
                        ApplicationResources.PotentialDataLossTitle,
                        ApplicationResources.PotentialDataLossNegativeButton,
                        ApplicationResources.PotentialDataLossPositiveButton);

                    return userAnswer;
                });

                // The negative button means discard: rerun with the original source of truth and
                // no check. Any other answer, for example a dismissed dialog, skips the rerun and
                // readOnlyResult keeps the first pass's PotentialDataLoss status.
                if (userAnswer == ApplicationResources.PotentialDataLossNegativeButton)
                {
                    _Log.LogDebug("DataLoss Popup - User selected: DELETE");
                    readOnlyResult = await SyncCompatibleTypes<IReadOnlyModel>(sourceOfTruth, false, false);
                }
                else if (userAnswer == ApplicationResources.PotentialDataLossPositiveButton)
                {
                    _Log.LogDebug("DataLoss Popup - User selected: SAVE");
                    SourceOfTruth newSourceOfTruth = SourceOfTruth.Mobile;
                    // The SAVE answer makes Mobile the source of truth for the rest of MainSync.
                    // Syncs below that pass useMainDevice true still have it replaced by the
                    // device role.
                    sourceOfTruth = newSourceOfTruth;
                    readOnlyResult = await SyncCompatibleTypes<IReadOnlyModel>(newSourceOfTruth, false, false);
                }

                checkForDataLoss = false;
            }
        }

        // A main device stops after the read-only pass. It syncs no trackings or inspections, and
        // MakeDeviceMain is not called.
        if (isMainDevice)
        {
            return readOnlyResult!;
        }

        // useMainDevice is true, so the source of truth comes from the auth service's device role
        // rather than from sourceOfTruth.
        var trackingResult = await SyncCompatibleTypes<ITrackingModel>(sourceOfTruth, true, false);

        // Resolved on each run. If it can't be resolved, MainSync fails with Error before the
        // inspection sync.
        IClaimsService? claimService = _serviceProvider.GetService<IClaimsService>();
        if (claimService == null)
        {
            _Log.LogError($"Unable to resolve claim service (null)");
            return new ServiceResult { Status = ServiceResultStatus.Error };
        }

        bool resultSuccess = true;
        Guid acceptedStatusId = ClaimStatusId.Accepted.GetGuid();
        // Fetches the claims that are not Accepted locally (byServer false). A failing fetch
        // returns its result straight away, so inspections are not synced and the device is not
        // made main.
        ServiceResult<IList<Claim>> claimsResult = await claimService.GetClaimsWhereAsync(x => x.StatusId != acceptedStatusId, byServer: false);
        if (claimsResult.Status != ServiceResultStatus.Success)
        {
            return claimsResult;
        }

        // Synchronize Inspections
        var claimInspectionResult = await SyncCompatibleTypes<IClaimInspectionModel, Guid?, Guid>(Guid.Empty, sourceOfTruth, true, checkForDataLoss);
        // Same prompt as for read-only data. Here checkForDataLoss is already false if the user
        // answered the first prompt.
        if (claimInspectionResult?.Status == ServiceResultStatus.PotentialDataLoss)
        {
            _Log.LogDebug("DataLoss Popup (ForLoop), waiting on user input");
            var userAnswer = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var userAnswer = await _DialogService.GetConfirmationResultAsync(
                    ApplicationResources.PotentialDataLossMessage,
                    ApplicationResources.PotentialDataLossTitle,
                    ApplicationResources.PotentialDataLossNegativeButton,
                    ApplicationResources.PotentialDataLossPositiveButton);

                return userAnswer;
            });

            if (userAnswer == ApplicationResources.PotentialDataLossNegativeButton)
            {
                _Log.LogDebug("DataLoss Popup - User selected: DELETE");
                claimInspectionResult = await SyncCompatibleTypes<IClaimInspectionModel, Guid?, Guid>(Guid.Empty, sourceOfTruth, true, false);
            }
            else if (userAnswer == ApplicationResources.PotentialDataLossPositiveButton)
            {
                _Log.LogDebug("DataLoss Popup - User selected: SAVE");
                sourceOfTruth = SourceOfTruth.Mobile;
                // SAVE passes useMainDevice false so that Mobile is actually used, unlike the
                // DELETE rerun, which keeps the device-role override.
                claimInspectionResult = await SyncCompatibleTypes<IClaimInspectionModel, Guid?, Guid>(Guid.Empty, sourceOfTruth, false, false);
            }

            checkForDataLoss = false;
        }

        // A dismissed inspection prompt also leaves PotentialDataLoss here and fails the sync.
        resultSuccess &= claimInspectionResult!.Status == ServiceResultStatus.Success;
        // After a read-only prompt, readOnlyResult holds the rerun's result; a dismissed dialog
        // leaves PotentialDataLoss, so the sync fails and the device is not made main.
        resultSuccess &= readOnlyResult!.Status == ServiceResultStatus.Success && trackingResult.Status == ServiceResultStatus.Success;

        if (resultSuccess)
        {
            _Log.LogDebug("Sync Success, making device into MainDevice");
            // Reached only on a non-main device when the read-only, tracking and inspection
            // results are all Success.
            _AuthService.MakeDeviceMain();
        }

        // The message joins only the tracking and read-only messages; inspection messages are not
        // included.
        var result = new ServiceResult
        {
            Status = resultSuccess ? ServiceResultStatus.Success : ServiceResultStatus.Failure,
            Message = trackingResult.Message + " " + readOnlyResult.Message
        };
        return result;
    }
}
