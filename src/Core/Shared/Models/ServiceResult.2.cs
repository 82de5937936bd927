using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    /// <summary>
    /// Adds a typed payload; factory methods other than Success leave Payload at default.
    /// </summary>
    public sealed class ServiceResult<ResultType> : ServiceResult
    {
        public ServiceResult()
        {
        }

        public ServiceResult(ResultType payload)
        {
            Payload = payload;
        }

        [JsonProperty("payload")]
        public ResultType Payload { get; set; }
    }
}
