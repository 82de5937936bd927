/*
 * Result envelope for service calls, made of a ServiceResultStatus and a message, with a generic
 * subclass that adds a typed payload. Static factories build one result per status. The generic
 * factories return ServiceResult<ResultType>, which still derives from the plain type, so any
 * caller can read Status the same way.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public class ServiceResult
    {
        /// <summary>
        /// Defaults to Success with an empty message, so a bare new ServiceResult() reports
        /// success.
        /// </summary>
        public ServiceResult()
        {
            Status = ServiceResultStatus.Success;
            Message = string.Empty;
        }

        [JsonProperty("status")]
        public ServiceResultStatus Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }


        /// <summary>
        /// Message keeps the constructor's empty string here.
        /// </summary>
        public static ServiceResult Success()
        {
            return new ServiceResult() { Status = ServiceResultStatus.Success };
        }

        /// <summary>
        /// Only the success factory fills Payload; the failure, error and warning variants leave it
        /// at default(ResultType).
        /// </summary>
        public static ServiceResult<ResultType> Success<ResultType>(ResultType payload)
        {
            return new ServiceResult<ResultType>() { Status = ServiceResultStatus.Success, Payload = payload };
        }

        /// <summary>
        /// Message is assigned even when null, so Failure() with no argument carries a null Message
        /// rather than the empty default; Error and Warning behave the same way.
        /// </summary>
        public static ServiceResult Failure(string message = null)
        {
            return new ServiceResult() { Status = ServiceResultStatus.Failure, Message = message };
        }

        public static ServiceResult<ResultType> Failure<ResultType>(string message = null)
        {
            return new ServiceResult<ResultType>() { Status = ServiceResultStatus.Failure, Message = message };
        }

        public static ServiceResult Error(string message = null)
        {
            return new ServiceResult() { Status = ServiceResultStatus.Error, Message = message };
        }

        public static ServiceResult<ResultType> Error<ResultType>(string message = null)
        {
            return new ServiceResult<ResultType>() { Status = ServiceResultStatus.Error, Message = message };
        }

        public static ServiceResult Warning(string message = null)
        {
            return new ServiceResult() { Status = ServiceResultStatus.Warning, Message = message };
        }

        public static ServiceResult<ResultType> Warning<ResultType>(string message = null)
        {
            return new ServiceResult<ResultType>() { Status = ServiceResultStatus.Warning, Message = message };
        }

        /// <summary>
        /// Sets no message, so the constructor's empty string remains.
        /// </summary>
        public static ServiceResult Offline()
        {
            return new ServiceResult() { Status = ServiceResultStatus.Offline };
        }
    }

    public sealed class ServiceResult<ResultType> : ServiceResult
    {
        /// <summary>
        /// Inherits the base defaults of Success and an empty message; Payload stays
        /// default(ResultType).
        /// </summary>
        public ServiceResult()
        {
        }

        /// <summary>
        /// Status stays Success from the base constructor, so this reads as a successful result.
        /// </summary>
        public ServiceResult(ResultType payload)
        {
            Payload = payload;
        }

        [JsonProperty("payload")]
        public ResultType Payload { get; set; }
    }
}
