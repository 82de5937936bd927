/*
 * Photo roles as combinable bit flags; for example, Cover | Excluded is 5.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

[Flags]
public enum PhotoType
{
	None = 0,
	Cover = 1,
	Diagram = 2,
	Excluded = 4,
	ContentInventory = 8
}
