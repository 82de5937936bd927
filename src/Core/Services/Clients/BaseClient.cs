using Lightning.MAUI.Core.Plugins.Network.Exceptions;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// Base of the service clients: turns a REST call into a <see cref="ServiceResult"/> that never
    /// throws.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// Awaits the call. A server that cannot be reached gives Offline, a denied call Failure, any
        /// other exception or an empty body Error.
        /// </summary>
        protected async Task<T> HandleResponse<T>(Task<T> call) where T : ServiceResult, new()
        {
            try
            {
                return await call.ConfigureAwait(false) ?? new T { Status = ServiceResultStatus.Error, Message = "Empty response." };
            }
            catch (Exception ex)
            {
                return ToResult<T>(ex, ServiceResultStatus.Failure);
            }
        }

        /// <summary>
        /// Like <see cref="HandleResponse{T}"/>, but a denied call gives Denied.
        /// </summary>
        protected async Task<T> HandleResponseWithDeniedCheck<T>(Task<T> call) where T : ServiceResult, new()
        {
            try
            {
                return await call.ConfigureAwait(false) ?? new T { Status = ServiceResultStatus.Error, Message = "Empty response." };
            }
            catch (Exception ex)
            {
                return ToResult<T>(ex, ServiceResultStatus.Denied);
            }
        }

        private static T ToResult<T>(Exception ex, ServiceResultStatus deniedStatus) where T : ServiceResult, new()
        {
            var status = ex switch
            {
                DeniedException => deniedStatus,
                HttpRequestException { StatusCode: null } or TaskCanceledException => ServiceResultStatus.Offline,
                _ => ServiceResultStatus.Error
            };
            return new T { Status = status, Message = ex.Message };
        }
    }
}
