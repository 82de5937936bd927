/*
 * A toolbox entry exposes only the command it runs.
 */
using Lightning.MAUI.Core.Infrastructure;

namespace Lightning.MAUI.Core.ViewModels.Toolbox;

public interface IToolboxItem
{
	ICommandExt Command { get; }
}
