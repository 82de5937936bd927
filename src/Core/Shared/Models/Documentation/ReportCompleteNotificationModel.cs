/*
 * Holds a single nullable string, UrlToReport, that points at a report.
 */
namespace Lightning.MAUI.Core.Shared.Models.Documentation;

public class ReportCompleteNotificationModel
{
    public string? UrlToReport { get; set; }
}
