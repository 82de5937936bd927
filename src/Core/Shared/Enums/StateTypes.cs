/*
 * Success or failure as codes 10 and 20, so zero matches neither.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum StateTypes
{
	Success = 10,
	Failed = 20
}
