using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Form started for a claim; the inputs and answers refer to it, so it syncs first. A new instance gets a fresh Id.
/// </summary>
[SyncrhonizeOrder(SyncrhonizeOrder.First)]
public sealed class ClaimResult : Lightning.MAUI.Core.Shared.Models.Inspection.ClaimResult, IClaimInspectionModel
{
    public ClaimResult()
    {
        Id = Guid.NewGuid();
    }

    [PrimaryKey]
    public override Guid? Id { get; set; }

    /// <summary>
    /// The bulk a row syncs in is its claim.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public Guid BulkId => ClaimId;
}
