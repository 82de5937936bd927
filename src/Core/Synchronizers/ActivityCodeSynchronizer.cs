/*
 * Binds the server-source synchronizer to WorkCode items keyed by string.
 */
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.MAUI.Core.Synchronizers;

public class ActivityCodeSynchronizer : ServerSourceSynchronizer<WorkCode, string>
{
}
