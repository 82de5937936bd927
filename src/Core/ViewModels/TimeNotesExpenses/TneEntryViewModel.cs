/*
 * Wraps one TneEntry for display and adds its claim number and work code type, looked up through
 * the injected claims and work-code services. SetTneEntryAsync is the only way to set the entry.
 * It fills the derived fields after both lookups finish, so they lag the entry until then.
 */
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using TneEntry = Lightning.MAUI.Core.Services.Models.TimeNotesExpenses.TneEntry;

namespace Lightning.MAUI.Core.ViewModels.TimeNotesExpenses;

public sealed class TneEntryViewModel : ObservableObject
{
  private readonly IClaimsService _claimService;
  private readonly IWorkCodeService _workCodeService;
  private TneEntry _tneEntry = null!;
  private string _claimNumber = null!;
  private WorkCodeType _workCodeType;

  public TneEntryViewModel(IClaimsService claimService, IWorkCodeService workCodeService)
  {
    _claimService = claimService;
    _workCodeService = workCodeService;
  }

  public TneEntry TneEntry
  {
    get => _tneEntry;
    private set
    {
      // Null is rejected before SetProperty, so TneEntry is never null once it has been set.
      var tneEntry = value ?? throw new ArgumentNullException(nameof(TneEntry));
      SetProperty(ref _tneEntry, tneEntry);
    }
  }

  public string ClaimNumber
  {
    get => _claimNumber;
    private set => SetProperty(ref _claimNumber, value);
  }

  public WorkCodeType WorkCodeType
  {
    get => _workCodeType;
    private set => SetProperty(ref _workCodeType, value);
  }

  /// <summary>
  /// The entry is stored first. If either lookup throws, ClaimNumber or WorkCodeType keeps its
  /// previous value and the exception reaches the caller.
  /// </summary>
  public async Task SetTneEntryAsync(TneEntry tneEntry)
  {
    TneEntry = tneEntry;
    var claim = await _claimService.GetClaimByUniqueId(tneEntry.ClaimUniqueId);
    ClaimNumber = claim.ClaimNo;

    var workCode = await _workCodeService.GetAsync(tneEntry.WorkCode);
    WorkCodeType = workCode.WorkCodeType;
  }
}
