/*
 * Ranks sync steps by value; an unset field defaults to First (0).
 */
namespace Lightning.MAUI.Core.Services.Models.Inspection;

public enum SyncrhonizeOrder
{
	/// <summary>
	/// As the largest int, Unspecified comes last in ascending order by value.
	/// </summary>
	Unspecified = int.MaxValue,
	First = 0,
	Second = 1,
	Third = 2,
	Forth = 3,
	Fifth = 4,
}
