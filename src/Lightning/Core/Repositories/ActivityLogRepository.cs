using Lightning.MAUI.Core.Services.Models.ActivityLog;

namespace Lightning.Core.Repositories;

/// <summary>
/// Stores ActivityLogData rows using only the shared RepositoryBase behaviour.
/// </summary>
public class ActivityLogRepository : RepositoryBase<ActivityLogData> {}
