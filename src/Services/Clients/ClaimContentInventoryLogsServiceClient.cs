/*
 * Fetches the content inventory logs for one claim. The claim id is added as a path segment to the
 * fixed route, and the GET goes through IRestService with MAX_RETRIES. The inherited
 * HandleResponse then processes the wrapped ServiceResult before it is returned to the caller.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Clients;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Services.Contracts;

namespace Lightning.MAUI.Services.Clients;

public class ClaimContentInventoryLogsServiceClient : BaseClient, IClaimContentInventoryLogsServiceClient
{
    private const string URL = "api/v1-claim/contentinventory/GetContentInventoryLogs"; 
    private const int MAX_RETRIES = 1;
    
    private readonly IRestService _restService;

    public ClaimContentInventoryLogsServiceClient(IRestService restService)
    {
        _restService = restService;
    }

    public async Task<ServiceResult<IReadOnlyCollection<ContentInventoryLog>>> GetContentInventoryLogsAsync(Guid claimId)
    {
        var result = await HandleResponse(_restService.GetAsync<ServiceResult<IReadOnlyCollection<ContentInventoryLog>>>(MAX_RETRIES, $"{URL}/{claimId}"));
        return result;
    }
}
