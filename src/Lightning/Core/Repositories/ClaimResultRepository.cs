using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores ClaimResult rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ClaimResultRepository : RepositoryBase<ClaimResult> {}
