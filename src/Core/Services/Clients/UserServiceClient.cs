/*
 * Wraps the user endpoints for the current user, terms and conditions, auth codes and passwords.
 * Each method builds a route under the one URL constant, calls the injected IRestService and hands
 * the task to HandleResponse from BaseClient. GET calls pass roleLevel 1, except the code request,
 * which passes 0.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared.Models;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <inheritdoc />
    /// <summary>
    /// This class handles all the communication with the json web service for Users operations.
    /// </summary>
    public class UserServiceClient : BaseClient, IUserServiceClient
    {
        private const string URL = "user/api/v1-users/User";

        private readonly IRestService _RestService;

        /// <summary>
        /// Constructs this service client and injects the rest service implementation.
        /// </summary>
        /// <param name="restService">The IRestService implmentation to use for communication with the web server.</param>
        public UserServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <summary>
        /// Gets the user that is currently logged in.
        /// </summary>
        /// <returns></returns>
        public Task<ServiceResult<User>> GetCurrentUser()
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<User>>(1, URL));
        }

        public async Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsText()
        {
            return await HandleResponse(
                _RestService.GetAsync<ServiceResult<TermsAndConditions>>(1, $"{URL}/terms-and-conditions"));
        }

        public async Task<ServiceResult<bool>> TermsAndConditions(bool accepted)
        {
            // accepted is interpolated as True or False, e.g.
            // user/api/v1-users/User/terms-and-conditions/True, and 1 is passed through to
            // PostAsync.
            return await HandleResponse(
                _RestService.PostAsync<ServiceResult<bool>>($"{URL}/terms-and-conditions/{accepted}", 1));
        }

        public async Task<ServiceResult> SendAuthCode(string authCode, string deviceId)
        {
            // Both values become path segments; this call passes 0 to PostAsync where the terms
            // call passes 1.
            return await HandleResponse(
                _RestService.PostAsync<ServiceResult>($"{URL}/validate-code/{authCode}/device/{deviceId}", 0));
        }

        public async Task<ServiceResult> RequestAuthCode()
        {
            // roleLevel 0 here, unlike the 1 used by the other GET calls.
            return await HandleResponse(
                _RestService.GetAsync<ServiceResult>(0, $"{URL}/generate-code"));
        }

        public Task<ServiceResult> UpdatePassword(string oldPassword, string newPassword)
        {
            // The passwords travel in the PUT body as an UpdatePassParams object, not in the URL.
            var payload = new UpdatePassParams(oldPassword, newPassword);
            return HandleResponse(_RestService.PutAsync<ServiceResult, UpdatePassParams>($"{URL}/password", payload));
        }

        public Task<ServiceResult<bool>> ForgotPassword(string email)
        {
            // The email becomes a path segment, e.g.
            // user/api/v1-users/User/{email}/reset-password, with no payload argument.
            return HandleResponse(
                _RestService.PostAsync<ServiceResult<bool>>($"{URL}/{email}/reset-password"));
        }
    }

    /// <summary>
    /// Body object for the password PUT; its two properties carry the old and new passwords.
    /// </summary>
    internal sealed class UpdatePassParams
    {
        public UpdatePassParams(string oldPassword, string newPassword)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
