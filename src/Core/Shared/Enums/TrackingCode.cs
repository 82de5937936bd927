/*
 * Tracked activity types keyed by fixed numeric codes, each with a Description text; None is zero.
 */
using System.ComponentModel;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Shared.Enums;

public enum TrackingCode
{
	[Description("Non-existent")]
	None = 0,
	/// <summary>
	/// Codes jump from 1501 to 1703–1707, and 1706 has no member.
	/// </summary>
	[Description("Mileage")]
	Mileage = 1501,
	[Description("Initial Contact with Insured")]
	InitialContactWithInsured = 1703,
	[Description("Initial Site Visit")]
	InitialSiteVisit = 1704,
	[Description("Initial Gross Estimate")]
	InitialGrossEstimate = 1705,
	[Description("1st Report")]
	FirstReport = 1707,
}
