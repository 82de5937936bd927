/*
 * Outcome of a service call; zero, the default, is Success.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum ServiceResultStatus
{
	Success,
	Failure,
	Warning,
	Error,
	Conflict,
	Offline,
	PotentialDataLoss,
	Denied
}
