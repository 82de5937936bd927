/*
 * Carries a changed claim together with the ClaimChangedValues describing the change; both
 * readonly fields are set once by the constructor.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Models.Claims;

namespace Lightning.MAUI.Core.Infrastructure;

public sealed class ClaimChangedEventArgs
{
    public readonly ClaimChangedValues ChangedValues;
    public readonly Claim Claim;

    public ClaimChangedEventArgs(ClaimChangedValues changedValues, Claim claim)
    {
        ChangedValues = changedValues;
        Claim = claim;
    }
}
