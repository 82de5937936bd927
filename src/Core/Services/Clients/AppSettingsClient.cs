/*
 * Fetches the server's application settings with one GET to a fixed path under the REST base URL.
 * HandleResponse turns an exception or an empty body into a ServiceResult status, so callers check
 * Status instead of catching.
 */
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// Reads the application settings the server holds for the app.
    /// </summary>
    public sealed class AppSettingsClient : BaseClient, IAppSettingsClient
    {
        private const string URL = "user/api/v1-users/AppSettings";

        private readonly IRestService _RestService;

        public AppSettingsClient(IRestService restService)
        {
            _RestService = restService;
        }

        public Task<ServiceResult<CoreApplicationSettings>> GetApplicationSettings()
        {
            // GetAsync without a role level allows one resend after a 401 or 403 before the call
            // fails.
            return HandleResponse(_RestService.GetAsync<ServiceResult<CoreApplicationSettings>>(URL));
        }
    }
}
