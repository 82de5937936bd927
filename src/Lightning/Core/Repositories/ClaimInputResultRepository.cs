using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores ClaimInputResult rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ClaimInputResultRepository : RepositoryBase<ClaimInputResult> {}
