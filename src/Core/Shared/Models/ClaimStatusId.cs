/*
 * Claim workflow states as codes from 10 to 80 in steps of ten, each with a Description text.
 */
using System.ComponentModel;

namespace Lightning.MAUI.Core.Shared.Models;

/// <summary>
/// No member is zero, so an unset field holds 0 with no name.
/// </summary>
public enum ClaimStatusId
{
	[Description("New")]
	New = 10,
	[Description("First Contact Made")]
	FirstContactMade = 20,
	[Description("Appointment Made")]
	AppointmentMade = 30,
	[Description("Field Report Complete")]
	FieldReportComplete = 40,
	[Description("Rejected")]
	Rejected = 50,
	[Description("Accepted")]
	Accepted = 60,
	[Description("Closed")]
	Closed = 70,
	[Description("Reassigned")]
	Reassigned = 80,
}
