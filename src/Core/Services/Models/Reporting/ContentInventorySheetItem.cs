/*
 * Holds one content inventory sheet row for a claim, with up to three photos, both as a SQLite row
 * and as JSON. Each photo has label, path, URL, thumbnail and file-name fields that serialize,
 * plus raw image and thumbnail bytes that JSON skips. Clone yields a copy without those byte
 * arrays, and IsInProgress tells whether any content field holds data.
 */
using Newtonsoft.Json;
using System;
using Lightning.MAUI.Core.Shared.Enums;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Reporting;

public sealed class ContentInventorySheetItem : IContentInventorySheetItem, ICloneable
{
    /// <summary>
    /// Local database key only; JSON leaves it out, so a serialized item does not carry it.
    /// </summary>
    [PrimaryKey, Unique, JsonIgnore]
    public Guid Id { get; set; }

    [JsonProperty]
    public Guid ClaimId { get; set; }

    [JsonProperty]
    public string ClaimNo { get; set; }

    [JsonProperty]
    public string SerialNo { get; set; }

    [JsonProperty]
    public string ItemName { get; set; }

    [JsonProperty]
    public int Quantity { get; set; }

    [JsonProperty]
    public string LocationByRoom { get; set; }

    [JsonProperty]
    public string AgeInYears { get; set; }

    /// <summary>
    /// Stored in SQLite as the enum but left out of JSON; ConditionTitle sends its name instead.
    /// </summary>
    [JsonIgnore]
    public ItemConditions Condition { get; set; }

    /// <summary>
    /// Serialized under the name "Condition" as the enum member's name text; it is computed, so it
    /// is not a SQLite column.
    /// </summary>
    [JsonProperty("Condition")]
    [Ignore]
    public string ConditionTitle => Condition.ToString();

    [JsonIgnore]
    public ItemStatus ItemStatus { get; set; }

    [JsonProperty]
    public string ItemDescription { get; set; }

    [JsonProperty]
    public string PhotoLabel1 { get; set; }

    [JsonProperty]
    public string Photo1 { get; set; }

    [JsonProperty]
    public string Photo1Url { get; set; }

    [JsonProperty]
    public string Photo1ThumbUrl { get; set; }

    /// <summary>
    /// Raw image bytes are kept in SQLite but not serialized; the Photo1 path, URL and file-name
    /// strings travel in JSON instead.
    /// </summary>
    [JsonIgnore]
    public byte[] Photo1Base64 { get; set; }

    [JsonIgnore]
    public byte[] Photo1ThumbBase64 { get; set; }

    [JsonProperty]
    public string Photo1FileName { get; set; }

    [JsonProperty]
    public string Photo1FileExtension { get; set; }

    [JsonProperty]
    public string Photo1ThumbnailFilename { get; set; }

    [JsonProperty]
    public string Photo1ThumbnailFileExtension { get; set; }

    [JsonProperty]
    public string PhotoLabel2 { get; set; }

    [JsonProperty]
    public string Photo2 { get; set; }

    [JsonProperty]
    public string Photo2Url { get; set; }

    [JsonProperty]
    public string Photo2ThumbUrl { get; set; }

    [JsonIgnore]
    public byte[] Photo2Base64 { get; set; }

    [JsonIgnore]
    public byte[] Photo2ThumbBase64 { get; set; }

    [JsonProperty]
    public string Photo2FileName { get; set; }

    [JsonProperty]
    public string Photo2FileExtension { get; set; }

    [JsonProperty]
    public string Photo2ThumbnailFilename { get; set; }

    [JsonProperty]
    public string Photo2ThumbnailFileExtension { get; set; }

    [JsonProperty]
    public string PhotoLabel3 { get; set; }

    [JsonProperty]
    public string Photo3 { get; set; }

    [JsonProperty]
    public string Photo3Url { get; set; }

    [JsonProperty]
    public string Photo3ThumbUrl { get; set; }

    [JsonIgnore]
    public byte[] Photo3Base64 { get; set; }

    [JsonIgnore]
    public byte[] Photo3ThumbBase64 { get; set; }

    [JsonProperty]
    public string Photo3FileName { get; set; }

    [JsonProperty]
    public string Photo3FileExtension { get; set; }

    [JsonProperty]
    public string Photo3ThumbnailFilename { get; set; }

    [JsonProperty]
    public string Photo3ThumbnailFileExtension { get; set; }

    public object Clone()
    {
        // MemberwiseClone gives a shallow copy: value fields and string references are shared,
        // which is harmless for immutable strings, but the byte arrays would be shared too.
        var clone = (ContentInventorySheetItem)MemberwiseClone();

        // Clears all six photo byte arrays so the clone neither shares nor carries the image data;
        // the path, URL and file-name strings remain.
        clone.Photo1Base64 = null;
        clone.Photo1ThumbBase64 = null;
        clone.Photo2Base64 = null;
        clone.Photo2ThumbBase64 = null;
        clone.Photo3Base64 = null;
        clone.Photo3ThumbBase64 = null;

        return clone;
    }

    /// <summary>
    /// Determines whether the content inventory sheet item is currently in progress.
    /// </summary>
    /// <returns>True if the content inventory sheet item is in progress, false otherwise.</returns>
    public bool IsInProgress()
    {
        // True as soon as any one field holds data: a positive Quantity, a Condition above zero,
        // or a non-empty name, room, age, description or photo path. ClaimId, ClaimNo, SerialNo,
        // labels and URLs are not checked, so an item with only ClaimNo set returns false.
        return Quantity > 0
            || (int)Condition > 0
            || !string.IsNullOrEmpty(ItemName)
            || !string.IsNullOrEmpty(LocationByRoom)
            || !string.IsNullOrEmpty(AgeInYears)
            || !string.IsNullOrEmpty(ItemDescription)
            || !string.IsNullOrEmpty(Photo1)
            || !string.IsNullOrEmpty(Photo2)
            || !string.IsNullOrEmpty(Photo3);
    }
}
