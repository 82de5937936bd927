/*
 * Describes one media file for a claim asset category: its names, size, capture time and position,
 * caption, order, URL, photo type and thumbnail.
 */
using System.ComponentModel;
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Media;

public class MediaAsset
{
    /// <summary>
    /// Each new instance gets a fresh Guid, which deserialization replaces when the JSON has an Id.
    /// </summary>
    [JsonProperty]
    public virtual Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Deserialization fails when this property, or Order below, is missing from the JSON.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public Guid ClaimAssetCategoryId { get; set; }

    [Description("File name as Guid")]
    public string? FileName { get; set; }

    [JsonProperty]
    [Description("Uploaded file name")]
    public string? Name { get; set; }

    [JsonProperty]
    public long Size { get; set; }

    [Description("File extension")]
    public string? Type { get; set; }

    [JsonProperty]
    public DateTime? Timestamp { get; set; }

    [JsonProperty]
    public double? Latitude { get; set; }

    [JsonProperty]
    public double? Longitude { get; set; }
    
    private string _Description = string.Empty;
    [JsonProperty]
    public string? Description 
    {
        get => _Description;
        // Null is stored as an empty string, so the getter never returns null.
        set => _Description = value ?? string.Empty;
    }

    [JsonProperty(Required = Required.Always)]
    public virtual int Order { get; set; }

    /// <summary>
    /// Newtonsoft finds this method by its name and skips AdjusterAlias on output; the value is
    /// still read on input.
    /// </summary>
    public bool ShouldSerializeAdjusterAlias() 
    {
        return false;
    }

    [JsonProperty]
    public string? Url { get; set; }

    [JsonProperty(PropertyName = "ReportFlags")]
    public PhotoType PhotoType { get; set; }

    [JsonProperty]
    [Description("Thumbnail File name as Guid")]
    public string? ThumbnailFilename { get; set; }

    [JsonProperty]
    public string? AdjusterAlias { get; set; }
}
