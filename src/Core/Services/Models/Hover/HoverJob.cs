using Lightning.MAUI.Core.Enums;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Hover;

/// <summary>
/// Hover job deep link kept for a claim and report type, so it can be opened offline.
/// </summary>
public sealed class HoverJob
{
    [PrimaryKey]
    public Guid Id { get; set; }

    public Guid ClaimId { get; set; }

    public HoverReportType ReportType { get; set; }

    public string HoverDeepLink { get; set; }
}
