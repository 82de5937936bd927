/*
 * Launcher activity shown with the splash theme that hands off to MainActivity. NoHistory keeps it
 * off the back stack, so pressing Back from MainActivity never returns here.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Maui.ApplicationModel;

namespace Lightning.MAUI.Platforms.Android
{
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, NoHistory = true, Exported = true,
        Name = "com.Lightning.SplashActivity"
    )]
    public class SplashActivity : Activity
    {
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);

            var intent = new Intent(Platform.CurrentActivity, typeof(MainActivity));
            StartActivity(intent);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Starts MainActivity from a thread-pool task. SetFlags replaces earlier flags, so the
            // intent ends with only NewTask set, and OverridePendingTransition(0, 0) turns off the
            // transition animation.
            Task.Factory.StartNew(() =>
            {
                var intent = new Intent(this, typeof(MainActivity));
                intent.SetFlags(ActivityFlags.NoAnimation);
                intent.SetFlags(ActivityFlags.NewTask);
                StartActivity(intent);
                OverridePendingTransition(0, 0);
            });
        }
    }
}
