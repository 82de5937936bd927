/*
 * Builds a HoverJob from a claim ID, deep link and report type.
 */
using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.Services.Models.Hover;

public interface IHoverJobFactory
{
	HoverJob New(Guid claimId, string deepLink, HoverReportType reportType);
}
