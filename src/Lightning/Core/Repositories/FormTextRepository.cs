/*
 * Stores and retrieves FormText records through the generic repository base class.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

public class FormTextRepository : RepositoryBase<FormText> {}
