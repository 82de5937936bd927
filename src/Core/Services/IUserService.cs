/*
 * Declares the user service. It holds the current User, raises UserChanged, and refreshes the user
 * from a username and a connected flag. The remaining methods mirror the user client calls as
 * async methods returning ServiceResult.
 */
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services;

public interface IUserService
{
    User User { get; }

    event EventHandler UserChanged;

    Task RefreshUserAsync(string username, bool connected);

    Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsTextAsync();

    Task<ServiceResult<bool>> TermsAndConditionsAsync(bool accepted);

    Task<ServiceResult> SendAuthCodeAsync(string authCode, string deviceId);

    Task<ServiceResult> RequestAuthCodeAsync();

    Task<ServiceResult> UpdatePasswordAsync(string oldPassword, string newPassword);

    Task<ServiceResult<bool>> ForgotPasswordAsync(string email);
}
