using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services.Clients.ClaimInspection
{
    /// <inheritdoc />
    /// <summary>
    /// Provides access to the bulk CRUD functions for ClaimResult.
    /// </summary>
    public sealed class ClaimResultClient : BaseClaimInspectionClient<ClaimResult>
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructs this service client and injects the rest service implementation.
        /// </summary>
        /// <param name="restService">The IRestService implmentation to use for communication with the web server.</param>
        public ClaimResultClient(IRestService restService) : base(restService) { }
    }
}
