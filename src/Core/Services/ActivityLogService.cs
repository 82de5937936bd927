/*
 * Fetches a claim's activity logs and tracks report submissions that are waiting for a new log
 * entry. GetActivityLogs asks the remote client when the app is connected, replaces the claim's
 * locally stored rows with a successful result, and otherwise reads the local repository.
 * WaitForLogEntryAsync records the claim and its start time in a shared in-memory map, takes a
 * baseline of the newest SubmissionDate, then polls GetActivityLogs until a newer entry appears,
 * the timeout passes or cancellation is requested. IsReportSubmissionInProgress reads the same map
 * and treats entries older than one minute as finished, removing them.
 */
using System.Diagnostics;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public sealed class ActivityLogService : IActivityLogService
{
    private readonly ILogger<ActivityLogService> _logger;
    private readonly IActivityLogServiceClient _activityLogServiceClient;
    private readonly IRepository<ActivityLogData> _activityLogRepository;
    private readonly IAppService _appService;
    /// <summary>
    /// Maps claim ID to the UTC start time of the most recent wait for that claim. A second wait
    /// for the same claim overwrites the value, and each wait's finally block only removes the
    /// entry if the value is still its own.
    /// </summary>
    private readonly IDictionary<Guid, DateTime> _inProgressReportSubmissions = new Dictionary<Guid, DateTime>();

    public ActivityLogService(
        ILogger<ActivityLogService> logProvider,
        IActivityLogServiceClient activityLogServiceClient,
        IRepository<ActivityLogData> activityLogRepository,
        IAppService appService)
    {
        _logger = logProvider;
        _activityLogServiceClient = activityLogServiceClient;
        _activityLogRepository = activityLogRepository;
        _appService = appService;
    }

    /// <summary>
    /// Returns an empty list if any exception is thrown before a result is assigned, so callers
    /// cannot tell a failure from a claim with no logs.
    /// </summary>
    public async Task<List<ActivityLogData>> GetActivityLogs(Guid claimId)
    {
        using (_logger.LogInOut())
        {
            var activityLogs = new List<ActivityLogData>();
            try
            {
                if (_appService.Connected)
                {
                    var activityLogResult = await _activityLogServiceClient.GetActivityLogs(claimId);
                    switch (activityLogResult)
                    {
                        // Only a Success status takes this branch; any other status falls through
                        // to the locally stored rows.
                        case { Status: ServiceResultStatus.Success } result:
                            activityLogs = result.Payload;
                            var existingActivityLogs = await _activityLogRepository.WhereAsync(x => x.ClaimId == claimId);
                            // Deleting before inserting keeps rows that the server no longer
                            // returns from lingering locally. If either repository call throws,
                            // the payload is already assigned, so the server result is still
                            // returned.
                            await _activityLogRepository.DeleteAllAsync(existingActivityLogs);
                            await _activityLogRepository.InsertAllAsync(activityLogs);
                            break;
                        default:
                            activityLogs = await _activityLogRepository.WhereAsync(x => x.ClaimId == claimId);
                            break;
                    }
                }
                else
                {
                    activityLogs = await _activityLogRepository.WhereAsync(x => x.ClaimId == claimId);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unable to retrieve Activity Log due to an exception.");
            }

            return activityLogs;
        }
    }

    public async Task WaitForLogEntryAsync(
        Guid claimId,
        Func<Task>? onLogEntryAppearedAsync = null,
        int timeoutSeconds = 60,
        int pollIntervalMs = 5000,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation($"{nameof(WaitForLogEntryAsync)}: Claim ID = {claimId}");

        var attempt = 0;
        // This timestamp marks which wait owns the map entry, so the finally block leaves alone an
        // entry written by a later call.
        var submissionStartTimeKey = DateTime.UtcNow;

        try
        {
            // Track the in-progress submission
            _inProgressReportSubmissions[claimId] = submissionStartTimeKey;

            // Fetch the latest log entry for the provided Claim ID
            var existingLogs = await GetActivityLogs(claimId);
            // Baseline is the newest entry before polling starts, or null when the claim has no
            // logs yet.
            var latestLog = existingLogs
                .OrderByDescending(log => log.SubmissionDate)
                .FirstOrDefault();

            // Start the timer for the timeout
            var timeout = TimeSpan.FromSeconds(timeoutSeconds);
            var stopwatch = Stopwatch.StartNew();

            // With the defaults of 60 seconds and 5000 ms, this gives about twelve polls, fewer if
            // each fetch is slow.
            while (stopwatch.Elapsed < timeout)
            {
                attempt++;

                cancellationToken.ThrowIfCancellationRequested(); // Handle cancellation

                var logs = await GetActivityLogs(claimId);

                if (logs.Any())
                {
                    // Compare logs by the latest SubmissionDate
                    bool newLogFound = latestLog == null || logs.Any(log => log.SubmissionDate > latestLog.SubmissionDate);

                    if (newLogFound)
                    {
                        _logger.LogInformation($"{nameof(WaitForLogEntryAsync)}: [Attempt {attempt}] Log entry found after {stopwatch.Elapsed.TotalSeconds:F1}s");

                        // Execute the callback if provided
                        if (onLogEntryAppearedAsync != null)
                        {
                            await onLogEntryAppearedAsync();
                        }

                        return; // Exit after success
                    }
                }

                _logger.LogInformation($"{nameof(WaitForLogEntryAsync)}: [Attempt {attempt}] Log entry not found. Waiting {pollIntervalMs}ms...");
                // Passing the token makes the delay throw OperationCanceledException when
                // cancelled, which the catch below logs as a warning.
                await Task.Delay(pollIntervalMs, cancellationToken);
            }

            _logger.LogInformation($"{nameof(WaitForLogEntryAsync)}: Stopped after timeout ({timeout.TotalSeconds}s) — log entry not found.");
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning($"{nameof(WaitForLogEntryAsync)}: [Attempt {attempt}] Operation was cancelled.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(WaitForLogEntryAsync)}: [Attempt {attempt}] Error: {ex.Message}");
        }
        finally
        {
            // Remove the claim from in-progress submissions, but only if it matches the current submission time
            if (_inProgressReportSubmissions.TryGetValue(claimId, out var currentStartTime) &&
                currentStartTime == submissionStartTimeKey)
            {
                // When the entry was already removed by IsReportSubmissionInProgress, or replaced
                // by a newer wait, this step is skipped.
                _logger.LogInformation($"{nameof(WaitForLogEntryAsync)}: Removing claim from from in-progress submissions.");
                _inProgressReportSubmissions.Remove(claimId);
            }
        }
    }

    /// <summary>
    /// True only while an entry exists and is under one minute old. Checking a stale entry also
    /// removes it. With the 60-second default timeout, a wait near its end can already be reported
    /// as not in progress.
    /// </summary>
    public bool IsReportSubmissionInProgress(Guid claimId)
    {
        if (!_inProgressReportSubmissions.TryGetValue(claimId, out var submissionTime))
        {
            _logger.LogInformation($"{nameof(IsReportSubmissionInProgress)}: No in-progress submission found for Claim ID {claimId}. Returning false.");
            return false;
        }

        var elapsedTime = DateTime.UtcNow - submissionTime;
        if (elapsedTime.TotalMinutes < 1)
        {
            _logger.LogInformation($"{nameof(IsReportSubmissionInProgress)}: Submission in progress for Claim ID {claimId}. Elapsed time: {elapsedTime.TotalMinutes:F2} minutes.");
            return true;
        }

        _logger.LogInformation($"{nameof(IsReportSubmissionInProgress)}: Submission timed out for Claim ID {claimId} after {elapsedTime.TotalMinutes:F2} minutes. Removing from in-progress.");
        _inProgressReportSubmissions.Remove(claimId);

        return false;
    }
}
