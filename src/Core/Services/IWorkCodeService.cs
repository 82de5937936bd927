/*
 * Declares lookups for WorkCode records: one by code, all of them, or those for the active claim
 * given a preselected code.
 */
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.MAUI.Core.Services;

public interface IWorkCodeService
{    
    Task<WorkCode> GetAsync(string code);

    Task<IList<WorkCode>> GetAllAsync();

    Task<IList<WorkCode>> GetForActiveClaimAsync(string preSelectedCode);
}
