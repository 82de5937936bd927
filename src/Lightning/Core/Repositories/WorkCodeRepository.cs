/*
 * Sealed repository giving storage access to WorkCode records through the generic base.
 */
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.Core.Repositories;

public sealed class WorkCodeRepository : RepositoryBase<WorkCode> {}
