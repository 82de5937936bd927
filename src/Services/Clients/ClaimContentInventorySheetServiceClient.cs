/*
 * Client for content inventory sheets. One call posts a batch of sheet items, and the other asks
 * for report status for a claim and group. Both go through IRestService with MAX_RETRIES, and the
 * inherited HandleResponse processes the ServiceResult.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Clients;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Services.Contracts;
using Lightning.MAUI.Shared.Enums;

namespace Lightning.MAUI.Services.Clients;

public class ClaimContentInventorySheetServiceClient : BaseClient, IClaimContentInventorySheetServiceClient
{
    private const string INSERT_CONTENT_INVENTORY_URL = "api/v1-claim/contentinventory/InsertContentInventory";
    /// <summary>
    /// string.Format fills {0} with the claim id and {1} with the group id, each in Guid's default
    /// hyphenated form.
    /// </summary>
    private const string INVENTORY_REPORT_URL = "api/v1-claim/contentinventory/GetContentInventoryReportStatus/{0}/{1}";
    private const int MAX_RETRIES = 1;
    
    private readonly IRestService _restService;

    public ClaimContentInventorySheetServiceClient(IRestService restService)
    {
        _restService = restService;
    }

    public async Task<ServiceResult<string>> SubmitContentInventorySheetItemsAsync(IReadOnlyCollection<ContentInventorySheetItem> items)
    {
        // Unlike GetAsync, this call takes the retry count last, after the URL and the request
        // body holding the items.
        var result = await HandleResponse(_restService.PostAsync<ServiceResult<string>, IReadOnlyCollection<ContentInventorySheetItem>>(INSERT_CONTENT_INVENTORY_URL, items, MAX_RETRIES));
        return result;
    }

    public async Task<ServiceResult<ContentInventoryStatus>> GetContentInventoryReportStatusAsync(Guid claimId, Guid groupId)
    {
        var result = await HandleResponse(_restService.GetAsync<ServiceResult<ContentInventoryStatus>>(MAX_RETRIES, string.Format(INVENTORY_REPORT_URL, claimId, groupId)));
        return result;
    }
}
