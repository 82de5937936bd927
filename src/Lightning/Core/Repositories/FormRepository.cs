/*
 * Provides storage access for Form records via the generic repository base class.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

public class FormRepository : RepositoryBase<Form> {}
