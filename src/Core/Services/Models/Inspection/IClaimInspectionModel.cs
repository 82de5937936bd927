namespace Lightning.MAUI.Core.Services.Models.Inspection;

/// <summary>
/// Id is nullable, so a model may exist before it has an identifier; BulkId is not nullable.
/// </summary>
public interface IClaimInspectionModel
	: IBulkSharedModel<Guid?, Guid>, IBulkCrudModel
{
	/// <summary>
	/// Gets or sets the ID of the Claim to which this model belongs.
	/// </summary>
	Guid ClaimId { get; set; }
}
