using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The test service client.
    /// </summary>
    public class TestServiceClient : BaseClient, ITestServiceClient
    {
        /// <summary>
        /// Holds both the request sender and its configuration, which provides the ping path.
        /// </summary>
        private readonly IRestService _RestService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestServiceClient"/> class.
        /// </summary>
        public TestServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <summary>
        /// Asynchronously sends a ping request to the service.
        /// </summary>
        /// <returns>The <see cref="Task"/> containing the <see cref="ServiceResult"/> with the ping result.</returns>
        public Task<ServiceResult> PingAsync()
        {
            // The path comes from configuration at call time, so changing PingPath changes the
            // next ping without rebuilding this client.
            return HandleResponse(_RestService.GetAsync<ServiceResult>(_RestService.Configuration.PingPath));
        }
    }
}
