using Lightning.MAUI.Core.Services.Models.Claims;

namespace Lightning.MAUI.Core.Services.Contracts;

/// <summary>
/// Reads claims by id or all at once.
/// </summary>
public interface IClaimServiceClient : IReadyOnlyClient<Claim, Guid?>
{
}
