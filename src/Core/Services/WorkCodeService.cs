/*
 * Reads work codes from the local repository and narrows them for the selected claim.
 * GetForActiveClaimAsync drops the first-contact, actual-inspection-date and
 * gross-initial-estimate codes once the claim already records that milestone or a stored TNE entry
 * for the claim uses the code, unless the caller passes that code as preSelectedCode. Without a
 * selected claim, every code is returned.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public sealed class WorkCodeService : IWorkCodeService
{
    /// <summary>
    /// ActivityCode values are written as plain decimal digit strings so they compare directly with
    /// WorkCode.Code and TneEntry.WorkCode; a member with value 12 becomes "12".
    /// </summary>
    private static readonly string _firstContactActivityCodeString = ((int)(ActivityCode.FirstContact)).ToString("D");
    private static readonly string _inspectionDateActivityCodeString = ((int)(ActivityCode.ActualInspectionDate)).ToString("D");
    private static readonly string _grossInitialEstimateActivityCodeString = ((int)(ActivityCode.GrossInitialEstimate)).ToString("D");
    private readonly ILogger<WorkCodeService> _logger;
    private readonly IRepository<WorkCode> _workCodeRepository;
    private readonly IRepository<TneEntry> _tneEntryRepository;
    private readonly IClaimsService _claimsService;

    public WorkCodeService(
        ILogger<WorkCodeService> loggerProvider,
        IRepository<WorkCode> workCodeRepository,
        IRepository<TneEntry> tneEntryRepository,
        IClaimsService claimsService)
    {
        _logger = loggerProvider;
        _workCodeRepository = workCodeRepository;
        _tneEntryRepository = tneEntryRepository;
        _claimsService = claimsService;
    }

    async Task<WorkCode> IWorkCodeService.GetAsync(string code)
    {
        WorkCode wc = await _workCodeRepository.FirstOrDefaultAsync(x => x.Id == code);

        return wc;
    }

    async Task<IList<WorkCode>> IWorkCodeService.GetAllAsync()
    {
        var wc = await _workCodeRepository.GetAllAsync();
        return wc;
    }

    async Task<IList<WorkCode>> IWorkCodeService.GetForActiveClaimAsync(string preSelectedCode)
    {
        // The returned scope is disposed when the method exits, on every return path.
        using var _ = _logger.LogInOut(memberName: nameof(IWorkCodeService.GetForActiveClaimAsync));

        var allWorkCodes = await _workCodeRepository.GetAllAsync();

        var selectedClaim = _claimsService.SelectedClaim;
        // With no selected claim, nothing is filtered and the TNE entries are not loaded.
        if (selectedClaim == null)
        {
            return allWorkCodes.ToList();
        }

        // Loads the entries for every claim; each check below filters them by ClaimUniqueId.
        var allTneEntries = await _tneEntryRepository.GetAllAsync();

        // Passing the first-contact code as preSelectedCode keeps it listed even when the claim
        // already has a FirstContactDate or a matching entry.
        if (preSelectedCode != _firstContactActivityCodeString && (selectedClaim.FirstContactDate.HasValue || allTneEntries.Any(x =>
                        x.ClaimUniqueId == selectedClaim.ClaimUniqueID &&
                        x.WorkCode == _firstContactActivityCodeString)))
        {
            // Each filter builds a new list, so later checks work on the already reduced set.
            allWorkCodes = new List<WorkCode>(allWorkCodes.Where(workCode =>
                workCode.Code != _firstContactActivityCodeString));
        }

        if (preSelectedCode != _inspectionDateActivityCodeString && (selectedClaim.InspectionDate.HasValue || allTneEntries.Any(x =>
                        x.ClaimUniqueId == selectedClaim.ClaimUniqueID &&
                        x.WorkCode == _inspectionDateActivityCodeString)))
        {
            allWorkCodes = new List<WorkCode>(allWorkCodes.Where(workCode =>
                workCode.Code != _inspectionDateActivityCodeString));
        }

        // A GrossInitialEstimate or a LastGIEUpdatedDate on the claim removes the code, as does a
        // matching entry.
        if (preSelectedCode != _grossInitialEstimateActivityCodeString && (selectedClaim.GrossInitialEstimate.HasValue ||
                selectedClaim.LastGIEUpdatedDate.HasValue ||
                allTneEntries.Any(x =>
                    x.ClaimUniqueId == selectedClaim.ClaimUniqueID && x.WorkCode == _grossInitialEstimateActivityCodeString)))
        {
            allWorkCodes = new List<WorkCode>(allWorkCodes.Where(workCode =>
                workCode.Code != _grossInitialEstimateActivityCodeString));
        }

        // ToList returns a new list, so callers never get the repository's own list, even when
        // nothing was removed.
        return allWorkCodes.ToList();
    }
}
