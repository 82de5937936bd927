/*
 * Holds one claim as a flat set of JSON-mapped properties: identifiers, adjuster, loss location,
 * policy terms, claimant, insured and insurer contacts, coordinates, status and estimate data. It
 * has no behavior, so other code reads and writes these fields directly. Reference-type and
 * nullable fields stay null when the JSON omits them. The non-nullable value types fall back to
 * their defaults, so a missing amount, coordinate, status id or drive time cannot be told apart
 * from a real zero.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Claims;

public class Claim
{
    /// <summary>
    /// Virtual like LineOfBusiness and ServiceType, so a derived type can override it; nullable, so
    /// a claim without an id carries null.
    /// </summary>
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public string? Company { get; set; }

    [JsonProperty]
    public string? AdjusterId { get; set; }

    [JsonProperty]
    public string? AdjusterAlias { get; set; }

    [JsonProperty]
    public string? ClaimNo { get; set; }

    [JsonProperty]
    public virtual string? LineOfBusiness { get; set; }

    [JsonProperty]
    public string? ClaimLocation { get; set; }

    [JsonProperty]
    public DateTime? LossDate { get; set; }

    [JsonProperty]
    public string? Description { get; set; }

    [JsonProperty]
    public string? LossAddress1 { get; set; }

    [JsonProperty]
    public string? LossAddress2 { get; set; }

    [JsonProperty]
    public string? City { get; set; }

    [JsonProperty]
    public string? State { get; set; }

    [JsonProperty]
    public string? Zip { get; set; }

    [JsonProperty]
    public string? Country { get; set; }

    [JsonProperty]
    public string? PolicyNo { get; set; }

    [JsonProperty]
    public DateTime? EffectiveDate { get; set; }

    [JsonProperty]
    public DateTime? ExpirationDate { get; set; }

    /// <summary>
    /// Deductible and Limit are non-nullable decimals, so absent values deserialize as 0, unlike
    /// GrossInitialEstimate, which stays null.
    /// </summary>
    [JsonProperty]
    public decimal Deductible { get; set; }

    [JsonProperty]
    public decimal Limit { get; set; }

    [JsonProperty]
    public DateTime? ClaimReceivedDate { get; set; }

    [JsonProperty]
    public DateTime? FirstContactDate { get; set; }
    /// <summary>
    /// Kept alongside FirstContactDate with no conversion between the two here, so each must be set
    /// on its own.
    /// </summary>
    [JsonProperty]
    public DateTime? FirstContactDateLocal { get; set; }
   
    [JsonProperty]
    public DateTime? InspectionDate { get; set; }

    [JsonProperty]
    public DateTime? LastUpdateDate { get; set; }

    [JsonProperty]
    public DateTime? AssignedDate { get; set; }

    //CoverageType
    [JsonProperty]
    public string? CoverageType { get; set; }

    //ClaimantName
    [JsonProperty]
    public string? ClaimantName { get; set; }

    //ClaimantPhoneNumber
    [JsonProperty]
    public string? ClaimantPhoneNumber { get; set; }

    //ClaimantEmail
    [JsonProperty]
    public string? ClaimantEmail { get; set; }

    //ClaimantContact
    [JsonProperty]
    public string? ClaimantContact { get; set; }

    //InsuredName
    [JsonProperty]
    public string? InsuredName { get; set; }

    //InsuredContact
    [JsonProperty]
    public string? InsuredContact { get; set; }

    //InsuredPhone
    [JsonProperty]
    public string? InsuredPhone { get; set; }

    //InsuredEmail
    [JsonProperty]
    public string? InsuredEmail { get; set; }

    //InsurerName
    [JsonProperty]
    public string? InsurerName { get; set; }

    //InsurerContact
    [JsonProperty]
    public string? InsurerContact { get; set; }

    //InsurerPhone
    [JsonProperty]
    public string? InsurerPhone { get; set; }

    //InsurerEmail
    [JsonProperty]
    public string? InsurerEmail { get; set; }
    
    //InsurerReference
    [JsonProperty]
    public string? InsurerReference { get; set; }

    /// <summary>
    /// Longitude and Latitude default to 0, so an unset location reads as the point 0,0 rather than
    /// null.
    /// </summary>
    [JsonProperty]
    public double Longitude { get; set; }

    [JsonProperty]
    public double Latitude { get; set; }

    [JsonProperty]
    public string? ClaimStatus { get; set; }

    /// <summary>
    /// StatusId is a non-nullable Guid next to the ClaimStatus string; nothing here keeps the two
    /// in step, and an absent id becomes Guid.Empty.
    /// </summary>
    [JsonProperty]
    public Guid StatusId { get; set; }

    [JsonProperty]
    public DateTime? FirstReportDate { get; set; }

    [JsonProperty]
    public DateTime? AcceptedDate { get; set; }

    [JsonProperty]
    public string? PreferredContact { get; set; }

    [JsonProperty]
    public virtual string? ServiceType { get; set; }

    [JsonProperty]
    public string? FldAdjFlg { get; set; }

    [JsonProperty]
    public string? ClaimUniqueID { get; set; }

    /// <summary>
    /// Plain int with no unit recorded here; absent JSON yields 0.
    /// </summary>
    [JsonProperty]
    public int EstimatedDriveTime { get; set; }

    [JsonProperty]
    public string? RejectReasonCode { get; set; }

    [JsonProperty]
    public string? RejectNotes { get; set; }

    [JsonProperty]
    public decimal? GrossInitialEstimate { get; set; }

    /// <summary>
    /// Nullable flag paired with GrossInitialEstimate and LastGIEUpdatedDate; null means the JSON
    /// gave no value.
    /// </summary>
    [JsonProperty]
    public bool? IsGIEFromCTABSE { get; set; }

    [JsonProperty]
    public DateTime? LastGIEUpdatedDate { get; set; }

    [JsonProperty]
    public DateTime? ReassignedDate { get; set; }

}
