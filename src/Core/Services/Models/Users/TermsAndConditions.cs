using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Services.Models.Users;

/// <summary>
/// Represents the terms and conditions.
/// </summary>
public sealed class TermsAndConditions
{
    /// <summary>
    /// Represents the text of the terms and conditions.
    /// </summary>
    [JsonProperty("Text")]
    public string Text { get; set; }
}
