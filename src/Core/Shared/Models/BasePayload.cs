/*
 * Empty base type that every payload class here derives from, directly or through
 * BaseClaimPayload.
 */
namespace Lightning.MAUI.Core.Shared.Models
{
    public class BasePayload
    {
    }
}
