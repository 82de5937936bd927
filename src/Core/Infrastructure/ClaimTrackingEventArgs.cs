/*
 * Immutable struct for a tracking event: its code, a manual flag, an optional transaction date and
 * an integer tag that defaults to 0.
 */
using System;
using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Infrastructure;

public struct ClaimTrackingEventArgs
{
    public readonly TrackingCode Code;
    public readonly bool IsManual;
    public readonly DateTime? TransactionDate;
    /// <summary>
    /// A default-constructed struct has Tag 0, IsManual false and a null date.
    /// </summary>
    public readonly int Tag;

    public ClaimTrackingEventArgs(TrackingCode code, bool isManual, DateTime? transactionDate = null,
        int tag = default)
    {
        Code = code;
        IsManual = isManual;
        TransactionDate = transactionDate;
        Tag = tag;
    }
}
