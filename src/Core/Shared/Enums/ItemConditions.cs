namespace Lightning.MAUI.Core.Shared.Enums;

/// <summary>
/// NotSelected is zero, so an uninitialized condition reads as not selected.
/// </summary>
public enum ItemConditions
{
	/// <summary>
	/// Default (initial) value indicating no condition has been/was not selected.
	/// </summary>
	NotSelected = 0,

	New = 1,

	Excellent = 2,

	Good = 3,

	Fair = 4
}
