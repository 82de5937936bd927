/*
 * Declares a client that fetches the activity log entries for one claim id, wrapped in a
 * ServiceResult.
 */
using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IActivityLogServiceClient
{
    Task<ServiceResult<List<ActivityLogData>>> GetActivityLogs(Guid claimId);
}
