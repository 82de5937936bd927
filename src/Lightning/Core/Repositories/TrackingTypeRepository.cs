/*
 * Provides storage access for TrackingType records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Trackings;

namespace Lightning.Core.Repositories;

public class TrackingTypeRepository : RepositoryBase<TrackingType> {}
