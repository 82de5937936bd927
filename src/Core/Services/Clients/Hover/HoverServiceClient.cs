/*
 * Asks the server to start a Hover job for a claim by posting to a route built from the claim id
 * and report type.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services.Clients.Hover
{
    public sealed class HoverServiceClient : BaseClient, IHoverServiceClient
    {
        private const string URL = "api/v1-claim/Hover";

        private readonly IRestService _restService;

        public HoverServiceClient(IRestService restService)
        {
            _restService = restService;
        }

        public Task<ServiceResult<string>> CreateHoverJob(Guid claimId, HoverReportType reportType)
        {
            // The report type is sent as its integer enum value, giving
            // api/v1-claim/Hover/{claimId}/{number}, so renumbering HoverReportType members
            // changes what the server receives.
            return HandleResponse(_restService.PostAsync<ServiceResult<string>>($"{URL}/{claimId}/{(int)reportType}"));
        }
    }
}
