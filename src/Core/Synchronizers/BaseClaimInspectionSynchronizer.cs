/*
 * Specializes bulk synchronization for claim inspection records, which are grouped by claim id. An
 * empty Guid as the bulk id means every claim that is not yet accepted. Local and remote fetches
 * both branch on that value: for one claim they query by its id, and otherwise they first load the
 * unaccepted claims through the claims service and keep only items that belong to them. A failed
 * claim lookup is returned as an error result before any repository or client call.
 */
using System.Linq.Expressions;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Sentry;

namespace Lightning.MAUI.Core.Synchronizers;

public abstract class BaseClaimInspectionSynchronizer<T> : BulkCrudSynchronizer<T, Guid?, Guid>
    where T : class, IClaimInspectionModel
{
    protected readonly IClaimsService _claimsService;

    protected BaseClaimInspectionSynchronizer(IClaimsService claimsService)
    {
        _claimsService = claimsService;
    }

    protected override bool IsDefaultBulkId(Guid bulkId)
    {
        return bulkId == Guid.Empty;
    }

    protected override Task<T?> GetLocalItem(IRepository<T> repository, Guid? id)
    {
        if (id == null) return null;
        return repository.FirstOrDefaultAsync(x => x.Id == id);
    }

    protected override async Task<ServiceResult<IList<T>>> GetLocalItemsAsync(IRepository<T> repository, Guid claimId)
    {
        if (IsDefaultBulkId(claimId))
        {
            var claimResult = await GetUnacceptedClaimsAsync();
            if (claimResult.Status != ServiceResultStatus.Success)
            {
                return ServiceResult.Error<IList<T>>(claimResult.Message);
            }

            // The claim ids are copied into a list so that the repository predicate can test
            // membership with Contains.
            var claimIds = claimResult.Payload!.Select(claim => claim.Id).ToList();
            var items = await repository.WhereAsync(item => claimIds.Contains(item.ClaimId));
            return ServiceResult.Success<IList<T>>(items);
        }
        else
        {
            var items = await repository.WhereAsync(item => item.ClaimId == claimId);
            return ServiceResult.Success<IList<T>>(items);
        }
    }

    protected override async Task<ServiceResult<IList<T>>> GetRemoteItemsAsync(Guid claimId, IBulkCrudClient<T, Guid?, Guid> client)
    {
        if (IsDefaultBulkId(claimId))
        {
            var claimResult = await GetUnacceptedClaimsAsync();
            if (claimResult.Status != ServiceResultStatus.Success)
            {
                return ServiceResult.Error<IList<T>>(claimResult.Message);
            }

            var result = await client.RetrieveAll();
            if (result.Status != ServiceResultStatus.Success)
            {
                return ServiceResult.Error<IList<T>>(result.Message);
            }

            // Every item is fetched from the server and then filtered in memory by BulkId. For
            // example, if claims A and B are unaccepted and the server returns items for A and C,
            // only the item for A is kept.
            var items = result.Payload!.Where(item => claimResult.Payload!.Any(claim => claim.Id == item.BulkId)).ToList();

            return ServiceResult.Success<IList<T>>(items);
        }
        else
        {
            // For a single claim, one bulk call is made and its result is returned unchanged,
            // whether it succeeded or failed.
            var result = await client.BulkRetrieve(claimId);
            return result;
        }
    }

    private async Task<ServiceResult<IList<Claim>>> GetUnacceptedClaimsAsync()
    {
        var acceptedStatusId = ClaimStatusId.Accepted.GetGuid();
        // Only the Accepted status is excluded, so a claim in any other status counts as
        // unaccepted.
        var claimResult = await _claimsService.GetClaimsWhereAsync(claim => claim.StatusId != acceptedStatusId);
        return claimResult;
    }
}
