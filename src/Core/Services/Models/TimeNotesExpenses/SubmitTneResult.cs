using Newtonsoft.Json;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

/// <summary>
/// Represents the result of submitting a time note expense form.
/// </summary>
public sealed class SubmitTneResult
{
    /// <summary>
    /// Represents a flag indicating whether the operation was successful or not.
    /// </summary>
    [JsonConverter(typeof(YesNoFlagConverter), true)]
    [JsonProperty("Err_Flg")]
    public bool Success { get; set; }

    /// <summary>
    /// Represents a message.
    /// </summary>
    [JsonProperty]
    public string Message { get; set; }
}
