/*
 * Declares the remote user calls: fetching the current user and the terms text, recording whether
 * the terms were accepted, requesting an auth code and sending one with a device id, and changing
 * or resetting a password.
 */
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface IUserServiceClient
{
    Task<ServiceResult<User>> GetCurrentUser();
    Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsText();
    Task<ServiceResult<bool>> TermsAndConditions(bool accepted);
    Task<ServiceResult> SendAuthCode(string authCode, string deviceId);
    Task<ServiceResult> RequestAuthCode();
    Task<ServiceResult> UpdatePassword(string oldPassword, string newPassword);
    Task<ServiceResult<bool>> ForgotPassword(string email);

}
