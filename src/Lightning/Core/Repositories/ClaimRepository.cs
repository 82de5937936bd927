using Lightning.MAUI.Core.Services.Models.Claims;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores Claim rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ClaimRepository : RepositoryBase<Claim> {}
