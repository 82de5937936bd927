/*
 * Sealed repository giving storage access to HoverJob records through the generic base.
 */
using Lightning.MAUI.Core.Services.Models.Hover;

namespace Lightning.Core.Repositories;

public sealed class HoverJobRepository : RepositoryBase<HoverJob> {}
