/*
 * Gives synchronizers shared logging and exception reporting. The logger and the Application
 * Insights service are resolved from the app-wide service provider when the object is constructed.
 * SendException tags each report with the name of the calling member, and it skips any sink that
 * was not registered, because GetService returns null for those.
 */
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sentry;

namespace Lightning.MAUI.Core.Synchronizers
{
    public abstract class BaseSynchronizer
    {
        private readonly IAppInsightsService _appInsightsService;

        protected readonly Microsoft.Extensions.Logging.ILogger<BaseSynchronizer> Log;
        protected readonly IServiceProvider ServiceProvider;

        protected BaseSynchronizer()
        {
            ServiceProvider = App.ServiceProvider;
            _appInsightsService = ServiceProvider.GetService<IAppInsightsService>();
            Log = ServiceProvider.GetService<Microsoft.Extensions.Logging.ILogger<BaseSynchronizer>>();
        }

        protected void SendException(Exception e, [CallerMemberName] string memberName = null)
        {
            Log?.LogError(e, $"Exception in {memberName}");
            _appInsightsService?.RecordException(e, $"Exception in {memberName}: {e.Message}");
        }

        /// <summary>
        /// Subclasses choose where sync messages go, and the caller's member name is filled in
        /// automatically.
        /// </summary>
        protected abstract void SyncLog(string message, [CallerMemberName] string method = null);
    }
}
