/*
 * Stores and retrieves FormOption records through the shared generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

public class FormOptionRepository : RepositoryBase<FormOption> {}
