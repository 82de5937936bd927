/*
 * States of a claim update check; Undefined is zero, the default value.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ClaimUpdateState
    {
        Undefined,
        InProgress,
        HasUpdates,
        RefreshUI,
        NoUpdates
    }
}
