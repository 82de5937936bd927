/*
 * Authentication contract covering online and offline login, logout, terms and conditions, auth
 * codes, password changes and device details. Login, terms and code calls return a ServiceResult
 * that wraps a tuple of user status and device status. Synchronous Try methods return per-user
 * values through out parameters, and the UserSessionUpdated event reports changes to the session.
 */
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Threading.Tasks;
using DeviceInfo = Lightning.MAUI.Core.Shared.Models.DeviceInfo;

namespace Lightning.MAUI.Core.Services;

public interface IAuthenticationService
{
    DeviceInfo DeviceInfo { get; set; }

    string LastUsername { get; }

    TimeSpan IdleTime { get; }

    bool IsMainDevice { get; }

    /// <summary>
    /// isBiometricLogin travels with the credentials, so one call serves both password and
    /// biometric sign-in.
    /// </summary>
    Task<ServiceResult<(UserStatus UserStatus, DeviceStatus DeviceStatus)>> LoginAsync(string username, string password, bool isBiometricLogin);

    Task<ServiceResult<(UserStatus UserStatus, DeviceStatus DeviceStatus)>> LoginOfflineAsync(string username, string password, bool isBiometricLogin);

    /// <summary>
    /// timeout defaults to false, which separates an ordinary logout from one flagged as a timeout.
    /// </summary>
    Task<ServiceResult> LogoutAsync(bool timeout = false);

    Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsTextAsync();

    Task<ServiceResult<(UserStatus UserStatus, DeviceStatus DeviceStatus)>> AcceptTermsAndConditionsAsync();

    Task<ServiceResult<(UserStatus UserStatus, DeviceStatus DeviceStatus)>> DeclineTermsAndConditionsAsync();

    Task<ServiceResult<(UserStatus UserStatus, DeviceStatus DeviceStatus)>> SendAuthCodeAsync(string code);

    Task<ServiceResult> RequestAuthCodeAsync();

    Task<ServiceResult> UpdatePasswordAsync(string currentPassword, string newPassword);

    /// <summary>
    /// Unlike most calls here, this one wraps a bool result inside the ServiceResult.
    /// </summary>
    Task<ServiceResult<bool>> ForgotPasswordAsync(string email);

    bool IsAuthenticated { get; }

    event EventHandler<UserSessionEventArgs> UserSessionUpdated;

    /// <summary>
    /// Returns a password through an out parameter alongside the bool.
    /// </summary>
    bool TryInitUserSession(string username, out string password);

    bool TryGetUserStatus(string username, out UserStatus userStatus, out DeviceStatus deviceStatus);

    /// <summary>
    /// Returns four out values for the user: a try counter and three long-typed dates.
    /// </summary>
    bool TryGetLockParamsForUser(string username, out int tryCounter, out long cooldownEndDate, out long lockDate, out long activeDate);

    bool TryGetValidationCodeDate(string username, out long validationCodeDate);

    void UpdateLockStateForUser(string username);

    void WipeDataForUser(string username);

    bool ValidateCurrentPassword(string password);

    bool MakeDeviceMain();

    /// <summary>
    /// Takes only a name and firmware, unlike IDeviceService, which also takes a device id.
    /// </summary>
    Task<ServiceResult> DeviceNameFirmware(string deviceName, string firmware);
}
