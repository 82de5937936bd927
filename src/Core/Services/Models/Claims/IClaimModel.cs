namespace Lightning.MAUI.Core.Services.Models.Claims;

/// <summary>
/// Marks the claim models, which are read from the server only.
/// </summary>
public interface IClaimModel
	: ISharedModel<Guid?>, IReadOnlyModel
{
}
