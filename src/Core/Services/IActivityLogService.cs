using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

/// <summary>
/// With the defaults of a 60 s timeout and 5000 ms polling, WaitForLogEntryAsync polls at most
/// about 12 times.
/// </summary>
public interface IActivityLogService
{
    /// <summary>
    /// Retrieves list of activity logs for a claim
    /// </summary>
    Task<List<ActivityLogData>> GetActivityLogs(Guid claimId);

    /// <summary>
    /// Subscribes to an event that triggers when an entry appears in the activity log and returns after it's received, no more than pollIntervalMs
    /// </summary>
    /// <param name="onLogEntryAppearedAsync">Subscribes to the event when function is created, triggers once regardless of CancellationToken</param>
    Task WaitForLogEntryAsync(Guid claimId, Func<Task> onLogEntryAppearedAsync = null,
                                      int timeoutSeconds = 60,
                                      int pollIntervalMs = 5000,
                                      CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous, unlike the list and wait members, which return Task.
    /// </summary>
    bool IsReportSubmissionInProgress(Guid claimId);
}
