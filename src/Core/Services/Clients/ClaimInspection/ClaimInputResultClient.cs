using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services.Clients.ClaimInspection
{
    /// <inheritdoc />
    /// <summary>
    /// Provides access to the bulk CRUD functions for ClaimInputResult.
    /// </summary>
    public sealed class ClaimInputResultClient : BaseClaimInspectionClient<ClaimInputResult>
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructs this service client and injects the rest service implementation.
        /// </summary>
        /// <param name="restService">The IRestService implmentation to use for communication with the web server.</param>
        public ClaimInputResultClient(IRestService restService) : base(restService) { }
    }
}
