using System;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources.Styles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Sentry;

namespace Lightning.MAUI
{
    public partial class App : Application
    {
        public static Application LightningApp { get; private set; }
        // Property to safely retrieve the service provider
        public static IServiceProvider ServiceProvider { get; set; }

        public App(IServiceProvider serviceProvider)
        {
            try
            {
                LightningApp = Current; // Assign to the property
                ServiceProvider = serviceProvider; // Assign to the property
                
                InitializeComponent();

                // Added after InitializeComponent so the App.xaml resources are already loaded
                // when MainStyles joins them.
                Resources.MergedDictionaries.Add(new MainStyles());
                // Forces light colours regardless of the device theme.
                Current.UserAppTheme = AppTheme.Light;
            }
            catch (Exception ex)
            {
                // Only ServiceProvider was stored before this point; if the failure came from the
                // assignment itself it is still null and this call throws.
                var logger = ServiceProvider.GetService<ILogger<App>>();
                logger?.LogError(ex, "Failed to initialize App constructor");
                // Use static Sentry API
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Each new window gets its own AppShell instance. The window's stop and resume (the
        /// activity's) are the app's entering background and foreground.
        /// </summary>
        protected override Window CreateWindow(IActivationState activationState)
        {
            var window = new Window(new AppShell());
            var appService = ServiceProvider.GetRequiredService<IAppService>();
            window.Stopped += (_, _) => appService.RaiseEnterBackground();
            window.Resumed += (_, _) => appService.RaiseEnterForeground();
            return window;
        }
    }
}
