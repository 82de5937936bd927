/*
 * Gets a deep link for a claim's hover report, preferring a new job from the service and otherwise
 * using one saved earlier in the repository. When connected, it asks the client to create a job.
 * On success it saves a job record built by the factory and then raises HoverJobSubmitted.
 * Offline, after a non-success status, or on an empty payload, it reads back the first stored job
 * with the same claim and report type. Errors are logged, never thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Hover;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels.Hover;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace Lightning.MAUI.Core.Services;

public sealed class HoverService : ObservableObject, IHoverService
{
    private readonly ILogger<HoverService> _logger;
    private readonly IHoverJobFactory _hoverJobFactory;
    private readonly IHoverServiceClient _hoverServiceClient;
    private readonly IRepository<HoverJob> _hoverJobRepository;
    private readonly IAppService _appService;

    /// <summary>
    /// Raised only after a newly created job has been saved, with the report passed in; a link read
    /// from the repository does not raise it.
    /// </summary>
    public event EventHandler<IHoverReportItem> HoverJobSubmitted;

    public HoverService(
        ILogger<HoverService> logProvider,
        IHoverJobFactory hoverJobFactory,
        IHoverServiceClient hoverServiceClient,
        IRepository<HoverJob> hoverJobRepository,
        IAppService appService)
    {
        _logger = logProvider;
        _hoverJobFactory = hoverJobFactory;
        _hoverServiceClient = hoverServiceClient;
        _hoverJobRepository = hoverJobRepository;
        _appService = appService;
    }
    /// <summary>
    /// Looks only at the local repository for a job with the same claim and report type; the
    /// service is not contacted.
    /// </summary>
    public async Task<bool> HasDeepLinkLocally(Guid claimId, HoverReportType reportType)
    {
        var exist = await _hoverJobRepository.AnyAsync(x => x.ClaimId == claimId && x.ReportType == reportType);
        return exist;
    }

    public async Task<string> GetDeepLinkForClaim(IHoverReportItem hoverReport)
    {
        using var _ = _logger.LogInOut(memberName: nameof(GetDeepLinkForClaim));

        // The empty string marks "no link yet" for the fallback check and is what callers get when
        // no link is found.
        string hoverDeepLink = string.Empty;

        try
        {
            if (_appService.Connected)
            {
                var hoverDeepLinkResult = await _hoverServiceClient.CreateHoverJob(hoverReport.ClaimId, hoverReport.ReportType);

                if (hoverDeepLinkResult.Status == ServiceResultStatus.Success)
                {
                    hoverDeepLink = hoverDeepLinkResult.Payload;

                    // The save is awaited before the event fires, so handlers can already find the
                    // job through HasDeepLinkLocally.
                    await _hoverJobRepository.SaveAsync(_hoverJobFactory.New(hoverReport.ClaimId, hoverDeepLink, hoverReport.ReportType));
                    HoverJobSubmitted?.Invoke(this, hoverReport);
                }
            }

            // An exception before this point skips the repository lookup.
            if (hoverDeepLink == string.Empty)
            {
                var hoverJob = await _hoverJobRepository.FirstOrDefaultAsync(x => x.ClaimId == hoverReport.ClaimId && x.ReportType == hoverReport.ReportType);

                if (hoverJob != null)
                {
                    hoverDeepLink = hoverJob.HoverDeepLink;
                }
            }
        }
        catch (System.Exception ex)
        {
            // The exception is swallowed, and the method returns whatever link was set before the
            // failure.
            _logger.LogError(ex, "Unable to generate hover link due to an exception.");
        }

        return hoverDeepLink;
    }
}
