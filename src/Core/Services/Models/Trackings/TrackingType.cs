/*
 * Tracking type stored in SQLite whose string TrackingCode drives two derived values, the Code
 * enum and IsDefault, both privately set and left out of JSON.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models.Trackings;
using SQLite;
using System;
using Lightning.MAUI.Core.Services.Extensions;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Services.Models.Trackings;

public sealed class TrackingType : Lightning.MAUI.Core.Shared.Models.Trackings.TrackingType
{
    [PrimaryKey]
    public override Guid Id { get; set; }

    public override string TrackingCode
    {
        get => base.TrackingCode;
        set
        {
            // Only a changed value recomputes; IsDefault becomes true just for the
            // InitialContactWithInsured and InitialSiteVisit codes.
            if (base.TrackingCode != value)
            {
                base.TrackingCode = value;
                Code = value.ToEnumValue<TrackingCode>();
                IsDefault = Code is Lightning.MAUI.Core.Shared.Enums.TrackingCode.InitialContactWithInsured or Lightning.MAUI.Core.Shared.Enums.TrackingCode.InitialSiteVisit;
            }
        }
    }

    [JsonIgnore]
    public TrackingCode Code { get; private set; }

    [JsonIgnore]
    public bool IsDefault { get; private set; }
}
