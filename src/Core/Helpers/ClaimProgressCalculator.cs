/*
 * Maps a claim's status id to a coarser ClaimProgress stage, then derives a localized label and a
 * formatted date from that stage. ClaimProgress compares StatusId with the Guid of each known
 * status in turn and returns on the first match. The other two extension methods call it and
 * switch on its result, so a stage with no arm in a switch falls to that switch's default.
 */
using System;
using System.Globalization;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Helpers
{
	/// <summary>
	/// Claim progress calculator.
	/// </summary>
	public static class ClaimProgressCalculator
	{
		/// <summary>
		/// Claims the progress.
		/// </summary>
		/// <returns>The progress.</returns>
		/// <param name="claim">Claim.</param>
		public static ClaimProgress ClaimProgress(this Claim claim)
		{
			if (claim.StatusId == ClaimStatusId.New.GetGuid())
			{
				return Model.ClaimProgress.New;
			}
			if (claim.StatusId == ClaimStatusId.FirstContactMade.GetGuid())
			{
				return Model.ClaimProgress.Contacted;
			}
			if (claim.StatusId == ClaimStatusId.FieldReportComplete.GetGuid())
			{
				return Model.ClaimProgress.Submitted;
			}
			if (claim.StatusId == ClaimStatusId.Reassigned.GetGuid())
			{
				return Model.ClaimProgress.Reassigned;
			}
			if (claim.StatusId == ClaimStatusId.Rejected.GetGuid())
			{
				return Model.ClaimProgress.Rejected;
			}
			if (claim.StatusId == ClaimStatusId.Accepted.GetGuid())
			{
				return Model.ClaimProgress.Accepted;
			}
			if (claim.StatusId == ClaimStatusId.AppointmentMade.GetGuid())
			{
				// An AppointmentMade claim moves from Contacted to Inspected only once its
				// inspection date has passed, measured against DateTime.UtcNow. An appointment an
				// hour ago yields Inspected; one tomorrow, or no date at all, yields Contacted.
				if (!claim.InspectionDate.HasValue || claim.InspectionDate.Value > DateTime.UtcNow)
				{
					return Model.ClaimProgress.Contacted;
				}
				
				return Model.ClaimProgress.Inspected;

			}
			// Any status id not matched above yields Unknown.
			return Model.ClaimProgress.Unknown;
		}

		/// <summary>
		/// Claims the progress description string.
		/// </summary>
		/// <returns>The progress description string.</returns>
		/// <param name="claim">Claim.</param>
		public static string ClaimProgressDescriptionString(this Claim claim)
		{
			// Unknown reaches the default arm, which returns the fixed text "Undefined" and not a
			// localized resource.
			return ClaimProgress(claim) switch
			{
				Model.ClaimProgress.New => Resources.AppResources.ClaimProgressNew,
				Model.ClaimProgress.Contacted => Resources.AppResources.ClaimProgressContacted,
				Model.ClaimProgress.Inspected => Resources.AppResources.ClaimProgressInspected,
				Model.ClaimProgress.Submitted => Resources.AppResources.ClaimProgressSubmitted,
				Model.ClaimProgress.Rejected => Resources.AppResources.ClaimProgressRejected,
				Model.ClaimProgress.Accepted => Resources.AppResources.ClaimProgressAccepted,
				Model.ClaimProgress.Reassigned => Resources.AppResources.ClaimProgressReassigned,
				_ => "Undefined",
			};
		}

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="Claim"/> status date.
		/// </summary>
		/// <param name="claim">Claim.</param>
		/// <param name="format">Date format.</param>
		public static string? ToStatusDateString(this Claim claim, string format)
		{
			// Rejected and Unknown have no arm and give an empty string. Each other stage gives
			// null when its date is unset, because of the null-conditional call.
			return ClaimProgress(claim) switch
			{
				Model.ClaimProgress.New => claim.ClaimReceivedDate?.ToString(format, CultureInfo.CurrentCulture),
				Model.ClaimProgress.Contacted => claim.FirstContactDate?.ToString(format, CultureInfo.CurrentCulture),
				Model.ClaimProgress.Inspected => claim.InspectionDate?.ToString(format, CultureInfo.CurrentCulture),
				Model.ClaimProgress.Submitted => claim.FirstReportDate?.ToString(format, CultureInfo.CurrentCulture),
				Model.ClaimProgress.Accepted => claim.AcceptedDate?.ToString(format, CultureInfo.CurrentCulture),
				Model.ClaimProgress.Reassigned => claim.ReassignedDate?.ToString(format, CultureInfo.CurrentCulture),
				_ => string.Empty,
			};
		}
	}
}
