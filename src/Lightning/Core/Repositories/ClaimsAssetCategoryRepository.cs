using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores ClaimAssetCategory rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ClaimsAssetCategoryRepository : RepositoryBase<ClaimAssetCategory> {}
