/*
 * Immutable snapshot of a user's session, held in readonly fields and rebuilt from JSON by
 * Newtonsoft through the JsonConstructor. The trailing constructor parameters are optional, so
 * JSON without the counter, date and main-device fields still loads with zero or false there. A
 * copy constructor duplicates another session and turns a null source into an empty session with
 * Unknown statuses.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Model
{
    public sealed class UserSession
    {
        public readonly string Username;
        public readonly string PasswordHash;
        public readonly long ExpiresAt;
        public readonly string Alias;
        public readonly UserStatus UserStatus;
        public readonly DeviceStatus DeviceStatus;
        public readonly bool IsMainDevice;
        
        /// <summary>
        /// Both Username and PasswordHash must be non-empty; a session holding only a refresh token
        /// reports false.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(PasswordHash);
        public readonly string RefreshToken;

        public readonly int LoginCounter;
        public readonly long CooldownEndDate;
        public readonly long SoftLockDate;
        public readonly long LastActivityDate;
        public readonly long ValidationCodeEnteredDate;

        /// <summary>
        /// Newtonsoft maps JSON by constructor parameter name, so each parameter carries the name
        /// of the field it fills, as the stored JSON does.
        /// </summary>
        [JsonConstructor]
        public UserSession(string username, string passwordHash, long expiresAt, string alias, UserStatus userStatus, DeviceStatus deviceStatus, string refreshToken, int loginCounter = 0, long cooldownEndDate = 0, long softLockDate = 0, long lastActivityDate = 0, long validationCodeEnteredDate = 0, bool isMainDevice = false)
        {
            Username = username;
            PasswordHash = passwordHash;
            ExpiresAt = expiresAt;
            Alias = alias;
            UserStatus = userStatus;
            DeviceStatus = deviceStatus;
            RefreshToken = refreshToken;
            LoginCounter = loginCounter;
            CooldownEndDate = cooldownEndDate;
            SoftLockDate = softLockDate;
            LastActivityDate = lastActivityDate;
            ValidationCodeEnteredDate = validationCodeEnteredDate;
            IsMainDevice = isMainDevice;
        }

        /// <summary>
        /// PasswordHash and RefreshToken are left out, so the session can appear inside
        /// UserSessionEventArgs.ToString without either value.
        /// </summary>
        public override string ToString()
        {
            return $"{Username}|{ExpiresAt}|{Alias}|{UserStatus}|{DeviceStatus}|{LoginCounter}|{CooldownEndDate}|{SoftLockDate}|{LastActivityDate}|{ValidationCodeEnteredDate}|{IsMainDevice}";
        }

        /// <summary>
        /// Copies field by field. With a null source every string is null, numbers are 0,
        /// IsMainDevice is false and both statuses are Unknown, so HasCredentials is false.
        /// </summary>
        public UserSession(UserSession session)
        {
            Username = session?.Username;
            PasswordHash = session?.PasswordHash;
            ExpiresAt = session?.ExpiresAt ?? 0;
            Alias = session?.Alias;
            UserStatus = session?.UserStatus ?? UserStatus.Unknown;
            DeviceStatus = session?.DeviceStatus ?? DeviceStatus.Unknown;
            RefreshToken = session?.RefreshToken;
            LoginCounter = session?.LoginCounter ?? 0;
            CooldownEndDate = session?.CooldownEndDate ?? 0;
            SoftLockDate = session?.SoftLockDate ?? 0;
            LastActivityDate = session?.LastActivityDate ?? 0;
            ValidationCodeEnteredDate = session?.ValidationCodeEnteredDate ?? 0;
            IsMainDevice = session?.IsMainDevice ?? false;
        }
    }
}
