using Lightning.MAUI.Core.Plugins.Location;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Claims;

/// <summary>
/// Local stored claim. Setting LineOfBusiness or ServiceType also sets the derived code, which is
/// neither stored nor serialized.
/// </summary>
public sealed class Claim : Lightning.MAUI.Core.Shared.Models.Claims.Claim, IClaimModel
{
    [PrimaryKey]
    public override Guid? Id { get; set; }

    public override string? LineOfBusiness
    {
        get => base.LineOfBusiness;
        set
        {
            if (base.LineOfBusiness != value)
            {
                base.LineOfBusiness = value;
                LineOfBusinessCode = value.ToEnumValue<LineOfBusinessCode>();
            }
        }
    }

    public override string? ServiceType
    {
        get => base.ServiceType;
        set
        {
            if (base.ServiceType != value)
            {
                base.ServiceType = value;
                ServiceTypeCode = value.ToEnumValue<ServiceTypeCode>();
            }
        }
    }

    [JsonIgnore]
    [Ignore]
    public LineOfBusinessCode LineOfBusinessCode { get; private set; }

    [JsonIgnore]
    [Ignore]
    public ServiceTypeCode ServiceTypeCode { get; private set; }

    /// <summary>
    /// A task plus claim is one of service type CXPTSKPL.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public bool IsTaskPlus => ServiceTypeCode == ServiceTypeCode.CXPTSKPL;

    /// <summary>
    /// The adjuster reports the gross initial estimate unless it comes from CTABSE.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public bool IsGrossInitialEstimateVisible => IsGIEFromCTABSE != true;

    /// <summary>
    /// The loss street lines, joined by a space (the claim callout on the map).
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public string FormattedStreetAddress => string.Join(" ", new[] { LossAddress1, LossAddress2 }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// The loss location as "City, State Zip".
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public string FormattedCityZipLocation => string.Join(", ", new[] { City, $"{State} {Zip}".Trim() }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// The map's clustering key for the claim's coordinates, as StateGeoLocation computes it (0 without a location).
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public long GeoKey => new StateGeoLocation { Latitude = Latitude, Longitude = Longitude }.GeoKey;

    public void SetStatusId(Guid statusId)
    {
        StatusId = statusId;
    }
}
