using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.ActivityLog;

/// <summary>
/// A report submission in a claim's activity log. Id is a local key only; a new instance gets a
/// fresh one.
/// </summary>
public sealed class ActivityLogData
{
    [JsonIgnore]
    [PrimaryKey]
    public Guid Id { get; set; } = Guid.NewGuid();

    [JsonProperty]
    public Guid ClaimId { get; set; }

    [JsonProperty]
    public DateTime SubmissionDate { get; set; }

    [JsonProperty]
    public string ReportType { get; set; }

    [JsonProperty]
    public string ReportName { get; set; }
}
