/*
 * Exposes claims through the read-only base client, passing the service name "claim" and the
 * controller name "Claim". It replaces the retrieve-all call with a plain GET on the base URL.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The claim service client.
    /// </summary>
    public sealed class ClaimServiceClient : BaseReadOnlyClient<Claim, Guid?>, IClaimServiceClient
    {
        public ClaimServiceClient(IRestService restService) : base(restService, "claim")
        {
        }

        protected override string ControllerName => "Claim";

        /// <inheritdoc/>
        public override Task<ServiceResult<IList<Claim>>> RetrieveAll()
        {
            // When Url is null, the GET goes to an empty path instead of failing while the string
            // is built.
            return HandleResponse(_restService.GetAsync<ServiceResult<IList<Claim>>>(Url ?? ""));
        }
    }
}
