/*
 * Holds the rules for account and device locks: login-attempt thresholds, time windows, parsing of
 * lock fields from server JSON, and mapping of user and device statuses to banner types and detail
 * texts. All times are Unix seconds in UTC, so the parsed dates and GetCooldownEndDate can be
 * passed straight to the Is... checks. The logger is resolved from App.ServiceProvider in the
 * static constructor, so the provider must exist before any method here is first called.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.Helpers;

public class LockHelper
{
    /// <summary>
    /// Three failed logins make the first set, and six (twice the threshold) make the second.
    /// </summary>
    public const int LOCK_TRY_LOGIN_THRESHOLD                   = 3;
    /// <summary>
    /// All these windows are in seconds, because they are compared with differences of Unix
    /// timestamps; 90 days is 90 × 86400 = 7776000.
    /// </summary>
    public const int LOCK_COOLDOWN_TIME                         = 600;      // 10 Minutes
    public const int LOCK_SOFT_LOCK_THRESHOILD_TIME             = 7776000;  // 90 Days
    public const int LOCK_HARD_LOCK_THRESHOILD_TIME             = 864000;   // 10 Days
    public const int LOCK_VALIDATION_CODE_LIFETIME              = 2592000;  // 30 Days

    private static readonly ILogger _Log;

    static LockHelper()
    {
        _Log = App.ServiceProvider.GetService<ILogger<LockHelper>>();
    }

    public static TopInfoMessageType LockThresholdInfoMessage(int loginCounter)
    {
        // Only a counter of exactly 3 gives LockUserLock; every other value, including 6 and
        // anything outside 1 to 6, gives Empty.
        TopInfoMessageType lvlInfoMessageType = loginCounter switch
        {
            <= 0 or
            > LOCK_TRY_LOGIN_THRESHOLD * 2 => TopInfoMessageType.Empty,
            LOCK_TRY_LOGIN_THRESHOLD => TopInfoMessageType.LockUserLock,
            _ => TopInfoMessageType.Empty,
        };
        return lvlInfoMessageType;
    }

    public static bool TryGetAttemptsCount(JObject rawJson, out int attemptsValue)
    {
        var ret = false;
        attemptsValue = 0;
        try
        {
            if (rawJson.TryGetValue("AttemptsCount", StringComparison.Ordinal, out JToken? attemptsJson))
            {
                // Non-numeric text makes int.Parse throw, which the catch logs, and false is
                // returned with 0.
                attemptsValue = int.Parse(attemptsJson.ToString());
                ret = true;
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, nameof(TryGetAttemptsCount));
        }
        return ret;
    }

    public static bool TryGetCooldownEndDate(JObject rawJson, out long cooldownEndDate)
    {
        var ret = false;
        cooldownEndDate = 0;
        try
        {
            if (rawJson.TryGetValue("CoolDownEndDate", StringComparison.Ordinal, out JToken? cooldownEndDateJson))
            {
                // If the key exists but its date does not parse, the method still returns true
                // with 0, which IsCooldownState treats as no cooldown.
                if (DateTime.TryParse(cooldownEndDateJson.ToString(), out DateTime retDateTime))
                {
                    // The parsed time is pinned to offset zero before it is converted to Unix
                    // seconds.
                    cooldownEndDate = new DateTimeOffset(retDateTime, TimeSpan.Zero).ToUnixTimeSeconds();
                }
                ret = true;
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, nameof(TryGetCooldownEndDate));
        }
        return ret;
    }

    public static bool TryGetSoftLockDate(JObject rawJson, out long softLockDate)
    {
        var ret = false;
        softLockDate = 0;
        try
        {
            if (rawJson.TryGetValue("UserSoftLockedDate", StringComparison.Ordinal, out JToken? softLockDateJson))
            {
                if (DateTime.TryParse(softLockDateJson.ToString(), out DateTime retDateTime))
                {
                    softLockDate = new DateTimeOffset(retDateTime, TimeSpan.Zero).ToUnixTimeSeconds();
                }
                // As with the cooldown date, a key that is present but unparsable gives true with
                // 0, and the lock checks treat 0 as no date.
                ret = true;
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, nameof(TryGetSoftLockDate));
        }
        return ret;
    }

    public static bool IsLoginTriesThresholdMetFirstSet(int loginCounter)
    {
        var ret = 0 < loginCounter && loginCounter == LOCK_TRY_LOGIN_THRESHOLD;
        return ret;
    }

    public static bool IsLoginTriesInBetweenThresholds(int loginCounter)
    {
        // This holds only for counters of 4 or 5, which lie strictly between the two thresholds.
        var ret = LOCK_TRY_LOGIN_THRESHOLD < loginCounter && loginCounter < LOCK_TRY_LOGIN_THRESHOLD * 2;
        return ret;
    }

    public static bool IsLoginTriesThresholdMetSecondSet(int loginCounter)
    {
        var ret = loginCounter == LOCK_TRY_LOGIN_THRESHOLD * 2;
        return ret;
    }

    /// <summary>
    /// For example, an end 300 s from now gives remainTime 300 and true. An end 900 s ahead gives
    /// false, because it exceeds the 600 s window, and a past end gives a negative value and false.
    /// </summary>
    public static bool IsCooldownState(long cooldownEndDate, out long remainTime)
    {
        long epochNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (cooldownEndDate != 0)
        {
            remainTime = cooldownEndDate - epochNow;
            return 0 < remainTime && !(remainTime > LOCK_COOLDOWN_TIME);
        }
        remainTime = 0;
        return false;
    }

    public static bool IsShouldSetSoftLock(long lastConnectedDate)
    {
        long epochNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (lastConnectedDate != 0)
        {
            long dateDiff = epochNow - lastConnectedDate;
            // A date in the future is clamped to a difference of 0, which counts as not due; true
            // needs at least 7776000 s since the last connection.
            if (0 > dateDiff) dateDiff = 0;
            return dateDiff != 0 && !(dateDiff < LOCK_SOFT_LOCK_THRESHOILD_TIME);
        }
        return false;
    }

    public static bool IsShouldSetHardLock(long softLockDate)
    {
        long epochNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (softLockDate != 0)
        {
            long dateDiff = epochNow - softLockDate;
            if (0 > dateDiff) dateDiff = 0;
            // This is the same rule as for the soft lock: true once at least 864000 s (10 days)
            // have passed since the soft-lock date.
            return dateDiff != 0 && !(dateDiff < LOCK_HARD_LOCK_THRESHOILD_TIME);
        }
        return false;
    }

    public static bool IsShouldEnterValidationCode(long validationCodeDate)
    {
        long epochNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (validationCodeDate != 0)
        {
            long dateDiff = epochNow - validationCodeDate;
            // With no clamp, a future date gives a negative difference, and the 0 < check rejects
            // it; true once 30 days have passed.
            return 0 < dateDiff && !(dateDiff < LOCK_VALIDATION_CODE_LIFETIME);
        }
        return false;
    }

    public static long GetCooldownEndDate()
    {
        // This is now plus 600 s, a value that IsCooldownState reports as active until it expires.
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + LOCK_COOLDOWN_TIME;
    }

    public static TopInfoMessageType UserStatusLockInfoMessage(UserStatus userStatus)
    {
        TopInfoMessageType lvlInfoMessageType;
        switch (userStatus)
        {
            case UserStatus.Locked:
                lvlInfoMessageType = TopInfoMessageType.LockUserLock;
                break;
            case UserStatus.SoftLocked:
                lvlInfoMessageType = TopInfoMessageType.LockUserSoftLock;
                break;
            case UserStatus.HardLocked:
            case UserStatus.Deactivated:
                lvlInfoMessageType = TopInfoMessageType.LockUserDeactivated;
                break;
            default:
                lvlInfoMessageType = TopInfoMessageType.Empty;
                break;
        }
        return lvlInfoMessageType;
    }

    /// <summary>
    /// These texts are literal, so their "10 minutes" and "10 days" wording does not follow the
    /// constants above; change both together.
    /// </summary>
    public static string UserStatusLockDetailsMessage(UserStatus userStatus)
    {
        string lvlDetailsMessage;
        switch (userStatus)
        {
            case UserStatus.Locked:
                lvlDetailsMessage = "Account Locked: The number of login attempts has been reached. Please wait 10 minutes before next try.";
                break;
            case UserStatus.SoftLocked:
                lvlDetailsMessage = "Account Soft Locked: Your device will be Hard Locked and Data Deleted in 10 days.\nContact Customer Service";
                break;
            case UserStatus.HardLocked:
            case UserStatus.Deactivated:
                lvlDetailsMessage = "Account Hard Locked: Your device will be Hard Locked and Data Deleted in 10 days.\nContact Customer Service";
                break;
            default:
                lvlDetailsMessage = string.Empty;
                break;
        }
        return lvlDetailsMessage;
    }

    /// <summary>
    /// Only SoftLocked and HardLocked map to a banner; every other status gives Empty.
    /// </summary>
    public static TopInfoMessageType DeviceStatusLockInfoMessage(DeviceStatus  deviceStatus )
    {
        TopInfoMessageType lvlInfoMessageType;
        switch (deviceStatus )
        {
            case DeviceStatus.SoftLocked:
                lvlInfoMessageType = TopInfoMessageType.LockDeviceSoftLock;
                break;
            case DeviceStatus.HardLocked:
                lvlInfoMessageType = TopInfoMessageType.LockDeviceHardLock;
                break;
            default:
                lvlInfoMessageType = TopInfoMessageType.Empty;
                break;
        }
        return lvlInfoMessageType;
    }

    public static string DeviceStatusLockDetailsMessage(DeviceStatus deviceStatus)
    {
        string lvlDetailsMessage;
        switch (deviceStatus)
        {
            case DeviceStatus.SoftLocked:
                lvlDetailsMessage = "Device Soft Locked.\nContact Customer Service";
                break;
            case DeviceStatus.HardLocked:
                lvlDetailsMessage = "Device Hard Locked.\nContact Customer Service";
                break;
            default:
                lvlDetailsMessage = string.Empty;
                break;
        }
        return lvlDetailsMessage;
    }
}
