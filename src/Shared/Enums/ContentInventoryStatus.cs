/*
 * Report processing state; zero, the default, is Error, not Processing.
 */
namespace Lightning.MAUI.Shared.Enums;

public enum ContentInventoryStatus
{
	Error = 0, Processing = 1, Complete = 2
}
