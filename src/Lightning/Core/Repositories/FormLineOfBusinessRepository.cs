using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores FormLineOfBusiness rows using only the shared RepositoryBase behaviour.
/// </summary>
public class FormLineOfBusinessRepository : RepositoryBase<FormLineOfBusiness> {}
