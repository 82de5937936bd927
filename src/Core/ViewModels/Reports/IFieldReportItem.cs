/*
 * A field report entry exposes only the command it runs.
 */
using Lightning.MAUI.Core.Infrastructure;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public interface IFieldReportItem
{
	ICommandExt Command { get; }
}
