using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Shared.Models;
using TneEntry = Lightning.MAUI.Core.Services.Models.TimeNotesExpenses.TneEntry;

namespace Lightning.MAUI.Core.Services.Contracts;

/// <summary>
/// Client for the QuanoVel controller; the submit result is a list, so one entry may yield several
/// results.
/// </summary>
public interface IQuanoVelServiceClient
{
	Task<ServiceResult<IList<SubmitTneResult>>> SubmitTneEntryAsync(TneEntry tneEntry);
}
