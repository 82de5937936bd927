/*
 * Provides storage access for Tracking records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Trackings;

namespace Lightning.Core.Repositories;

public class TrackingRepository : RepositoryBase<Tracking> {}
