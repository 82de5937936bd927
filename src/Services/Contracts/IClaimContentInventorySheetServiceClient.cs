/*
 * Submits content inventory sheet items and gets back a string result, and reads the report status
 * for a claim and group ID.
 */
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Shared.Enums;

namespace Lightning.MAUI.Services.Contracts;

public interface IClaimContentInventorySheetServiceClient
{
	Task<ServiceResult<string>> SubmitContentInventorySheetItemsAsync(IReadOnlyCollection<ContentInventorySheetItem> items);
	Task<ServiceResult<ContentInventoryStatus>> GetContentInventoryReportStatusAsync(Guid claimId, Guid groupId);
}
