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

    public void SetStatusId(Guid statusId)
    {
        StatusId = statusId;
    }
}
