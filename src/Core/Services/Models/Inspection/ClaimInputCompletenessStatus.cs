/*
 * Progress of a claim's input, in three stages; zero is NotStarted.
 */
namespace Lightning.MAUI.Core.Services.Models.Inspection;

public enum ClaimInputCompletenessStatus
{
	NotStarted,
	InProgress,
	Complete,
}
