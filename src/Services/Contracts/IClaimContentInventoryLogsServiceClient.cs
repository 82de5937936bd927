/*
 * Fetches a claim's content inventory logs as a read-only collection wrapped in a ServiceResult.
 */
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Services.Contracts;

public interface IClaimContentInventoryLogsServiceClient
{
	Task<ServiceResult<IReadOnlyCollection<ContentInventoryLog>>> GetContentInventoryLogsAsync(Guid claimId);
}
