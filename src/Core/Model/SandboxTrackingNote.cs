/*
 * Plain record of a note attached to one claim and tracking code, each type carrying its own
 * constant KEY.
 */
using System;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Model;

public class SandboxTrackingNote
{
	public const string KEY = "SANDBOX_TRACKING_NOTE";

	public Guid ClaimId { get; set; }
	public TrackingCode Code { get; set; }
	public string Note { get; set; }
}

public class SandboxTrackingNoteFrom : SandboxTrackingNote
{
	/// <summary>
	/// new hides the base KEY. Because constants bind to the type named, SandboxTrackingNote.KEY
	/// still yields the base value.
	/// </summary>
	public new const string KEY = "SANDBOX_TRACKING_NOTE_FROM";
}
