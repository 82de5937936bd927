/*
 * Provides storage access for FormOptionType records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

public class FormOptionTypeRepository : RepositoryBase<FormOptionType> {}
