/*
 * An activity log entry exposes only the command it runs.
 */
using Lightning.MAUI.Core.Infrastructure;

namespace Lightning.MAUI.Core.ViewModels.ActivityLog;

public interface IActivityLogItem
{
	ICommandExt Command { get; }
}
