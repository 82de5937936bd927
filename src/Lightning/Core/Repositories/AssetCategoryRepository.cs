using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores AssetCategory rows using only the shared RepositoryBase behaviour.
/// </summary>
public class AssetCategoryRepository : RepositoryBase<AssetCategory> {}
