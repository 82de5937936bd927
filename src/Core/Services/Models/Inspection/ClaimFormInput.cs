using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Form input copied for a claim; it syncs after its claim result. A new instance gets a fresh Id.
/// </summary>
[SyncrhonizeOrder(SyncrhonizeOrder.Second)]
public sealed class ClaimFormInput : Lightning.MAUI.Core.Shared.Models.Inspection.ClaimFormInput, IClaimInspectionModel
{
    public ClaimFormInput()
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
