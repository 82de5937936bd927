using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores FormInputType rows using only the shared RepositoryBase behaviour.
/// </summary>
public class FormInputTypeRepository : RepositoryBase<FormInputType> {}
