/*
 * Generic JSON envelope mapping lowercase "status" and "payload" keys onto Status and Payload.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Services.Models;

public sealed class ResponseBase<T>
{
    [JsonProperty(PropertyName = "status")]
    public int Status { get; set; }

    [JsonProperty(PropertyName = "payload")]
    public T Payload { get; set; }
}
