/*
 * Plain record of a tracked quantity for one claim, tracking code and time. KEY is a constant
 * identifier for the type.
 */
using System;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Model;

public class SandboxTracking
{
	public const string KEY = "SANDBOX_TRACKING";

	public Guid ClaimId { get; set; }
	public TrackingCode Code { get; set; }
	public DateTime DateTime { get; set; }
	public double Quantity { get; set; }
}
