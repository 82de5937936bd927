using Android.App;
using Android.Content;
using Android.Content.PM;
using Lightning.MAUI.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI;

/// <summary>
/// Listed configuration changes are handled in place instead of recreating the activity. Single-top:
/// a tapped notification brings its intent to the running activity.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// A tapped notification's type and payload reach the running app as the notification the user
    /// responded to.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        Intent = intent;
        if (App.ServiceProvider.GetRequiredService<ILaunchedNotificationChecker>().CheckLaunchedFromNotification() is { } tapped)
        {
            var appService = App.ServiceProvider.GetRequiredService<IAppService>();
            appService.RaiseNotificationReceived(tapped.NotificationType, tapped.Payload, true);
            appService.SetUserRespondedToNotification();
        }
    }
}
