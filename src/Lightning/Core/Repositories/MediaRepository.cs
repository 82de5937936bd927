/*
 * Provides storage access for MediaAsset records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.Core.Repositories;

public class MediaRepository : RepositoryBase<MediaAsset> {}
