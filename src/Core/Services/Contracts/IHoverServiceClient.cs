/*
 * Declares one call that creates a job of the given HoverReportType for a claim and returns a
 * string result.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IHoverServiceClient
{
    Task<ServiceResult<string>> CreateHoverJob(Guid claimId, HoverReportType reportType);
}
