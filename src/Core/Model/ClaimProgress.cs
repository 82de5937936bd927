/*
 * Claim progress stages. Unknown is the zero value, so default(ClaimProgress) is Unknown.
 */
namespace Lightning.MAUI.Core.Model;

public enum ClaimProgress
{
    Unknown,
    New,
    Contacted,
    Inspected,
    Submitted,
    Rejected,
    Accepted,
    Reassigned,
}
