/*
 * Provides storage access for TrackingNote records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Trackings;

namespace Lightning.Core.Repositories;

public class TrackingNoteRepository : RepositoryBase<TrackingNote> {}
