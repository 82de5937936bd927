using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Answer to a claim form input; it syncs after its input. A new instance gets a fresh Id.
/// </summary>
[SyncrhonizeOrder(SyncrhonizeOrder.Third)]
public sealed class ClaimInputResult : Lightning.MAUI.Core.Shared.Models.Inspection.ClaimInputResult, IClaimInspectionModel
{
    public ClaimInputResult()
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
