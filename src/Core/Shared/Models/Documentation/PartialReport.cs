/*
 * Pairs a nullable claim id with string-keyed boolean flags, one per report.
 */
namespace Lightning.MAUI.Core.Shared.Models.Documentation;

public sealed class PartialReport
{
    public Guid? ClaimId { get; set; }

    public Dictionary<string, bool>? Reports { get; set; }
}
