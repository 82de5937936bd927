using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores ClaimFormInput rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ClaimFormInputRepository : RepositoryBase<ClaimFormInput> {}
