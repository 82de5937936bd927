/*
 * One Hover report entry for a claim: title, enabled state, report type and command, plus a
 * Refresh method.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;

namespace Lightning.MAUI.Core.ViewModels.Hover;

public interface IHoverReportItem
{
	ICommandExt Command { get; }
	string Title { get; }
	bool IsEnabled { get; set; }
	Guid ClaimId { get; }
	HoverReportType ReportType { get; }

	void Refresh();
}
