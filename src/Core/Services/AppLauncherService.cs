/*
 * Opens URLs and Android settings screens and reports the device name; each public method hands
 * straight to a protected Android helper that does the work. Settings and URL launches start
 * activities from the current activity's application context, so their intents carry the new-task
 * flag. Only CanOpenUrl turns failures into false; the launch methods return true whenever they
 * don't throw.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Android.Content;
using Microsoft.Maui.Storage;

using Lightning.MAUI.Core.Services;

namespace Lightning.MAUI.Core.Services;

public class AppLauncherService : IAppLauncherService
{
    protected readonly ILogger _Log;
    
    public AppLauncherService(ILogger<AppLauncherService> logProvider)
    {
        _Log = logProvider;
        _Log.LogDebug("{Type} - Creating Launcher Service constructor",nameof(AppLauncherService));
    }

    /// <summary>
    /// Returns a bool indicating whether is was possible to open a URI.
    /// </summary>
    /// <param name="urlText">The Url Text to act upon.</param>
    /// <returns>Whether the Url was handed over to be opened.</returns>
    public Task<bool> OpenUrl(string urlText)
    {
        return LaunchUrl(urlText);
    }
    public Task<bool> OpenDeviceSettings()
    {
        return LaunchSettings();
    }
    public Task<string> DeviceName()
    {
        return GetDeviceName();
    }
    public Task<bool> CanOpenUrl(string urlText)
    {
        return CanLaunchUrl(urlText);
    }
    protected Task<bool> LaunchSettings()
    {
        // If no activity is current, reading ApplicationContext here throws a
        // NullReferenceException.
        var context = Platform.CurrentActivity!.ApplicationContext;

        var intent = new Intent();
        // API level 28 and above opens fingerprint enrolment; older versions fall back to the
        // general security settings screen.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 28) // and better
        {
            intent.SetAction(Android.Provider.Settings.ActionFingerprintEnroll);
            intent.SetFlags(ActivityFlags.NewTask);
        }
        else
        {
            intent.SetAction(Android.Provider.Settings.ActionSecuritySettings);
        }
        // SetFlags replaces any earlier flags, and Android needs the new-task flag when starting
        // an activity from an application context rather than an activity.
        intent.SetFlags(ActivityFlags.NewTask);
        intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, context!.PackageName);

        context.StartActivity(intent);

        return Task.FromResult(true);
    }
    protected async Task<bool> CanLaunchUrl(string urlText)
    {
        try
        {
            // Any exception from the launcher check is logged and reported as false rather than
            // thrown.
            var result = await Launcher.CanOpenAsync(urlText);
            return result;
        }
        catch (Exception ex)
        {
            _Log.LogError(ex,"Can launch url failed.");
            return false;
        }
    }
    protected Task<bool> LaunchUrl(string urlText)
    {
        var uri = Android.Net.Uri.Parse(urlText);
        var intent = new Intent(Intent.ActionView, uri);
        intent.AddFlags(ActivityFlags.NewTask);
        var context = Platform.CurrentActivity!.ApplicationContext;

        try
        {
            context!.StartActivity(intent);
        }
        catch (ActivityNotFoundException)
        {
            // When no app handles the view intent, this second attempt first looks for a resolving
            // activity and quietly does nothing if none exists, yet true is still returned.
            ViewInBrowser(context!, urlText);
        }

        return Task.FromResult(true);
    }
    protected Task<string> GetDeviceName()
    {
        // The name is read synchronously and wrapped in an already completed task.
        var myDevice = new TaskCompletionSource<string>();
        myDevice.SetResult(Microsoft.Maui.Devices.DeviceInfo.Name);
        
        return myDevice.Task;
    }
    
    private void ViewInBrowser(Context context, string url)
    {
        var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));

        if (context!.PackageManager != null && intent.ResolveActivity(context.PackageManager) != null)
        {
            context.StartActivity(intent);
        }
    }
}
