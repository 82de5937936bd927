// Stands in for the phone's runtime permissions under MAUI Essentials' Permissions (Android's
// permission dialogs): MAUI has no hook for them on plain net10.0, where every check throws, so the
// checks and requests of every permission are patched (Harmony) to answer what the user has granted.
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;

namespace DeviceStandIn;

/// <summary>
/// The user's answer to every permission check and request: <see cref="Status"/> (Granted unless a
/// test says otherwise).
/// </summary>
public static class PermissionsStandIn
{
    public static PermissionStatus Status { get; set; } = PermissionStatus.Granted;

    internal static void Install()
    {
        var harmony = new Harmony("DeviceStandIn.Permissions");
        var answer = new HarmonyMethod(typeof(PermissionsStandIn).GetMethod(nameof(Answer), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
        foreach (var name in new[] { nameof(Permissions.BasePermission.CheckStatusAsync), nameof(Permissions.BasePermission.RequestAsync) })
            harmony.Patch(typeof(Permissions.BasePlatformPermission).GetMethod(name), prefix: answer);
    }

    static bool Answer(ref Task<PermissionStatus> __result)
    {
        StandIns.Print("permission asked: " + Status);
        __result = Task.FromResult(Status);
        return false;
    }
}
