using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Lightning.MAUI.Core.Services;

public interface IPermissionService
{
    /// <summary>
    /// Asynchronously checks the permission status.
    /// </summary>
    /// <typeparam name="T">The type of the permission to be checked for.</typeparam>
    Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

    /// <summary>
    /// Asynchronously requests the specified permission.
    /// </summary>
    /// <typeparam name="T">The type of the permission to be requested for.</typeparam>
    Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

    /// <summary>
    /// Combines the status check and the request into one call, driven by the args; returns whether
    /// permission was granted.
    /// </summary>
    Task<bool> TryAcquirePermission<T>(TryAcquirePermissionArgs<T> args) where T : BasePermission, new();

    /// <summary>
    /// Opens the app settings.
    /// </summary>
    void OpenAppSettings();
}
