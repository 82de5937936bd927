/*
 * Provides storage access for LineOfBusiness records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

public class LineOfBusinessRepository : RepositoryBase<LineOfBusiness> {}
