/*
 * Claim payload with no members of its own beyond BaseClaimPayload.
 */
namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class ClaimUpdatedPayload : BaseClaimPayload
    {
    }
}
