/*
 * Stores small app settings in MAUI Preferences: per-permission first-use flags, a device id
 * created on first request, the log level as an enum name and an optional date for verbose
 * logging.
 */
using Microsoft.Maui.Storage;
using System;
using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.Services;

public sealed class SettingsService : ISettingsService
{
    const string FIRST_TIME_USE_KEY_BASE = "FIRST_TIME_USE_PERMISSION";
    const string DEVICE_ID_KEY = "DEVICE_ID_KEY";
    const string LOG_LEVEL = nameof(LOG_LEVEL);
    const string VERBOSE_LOG_SET_DATE = nameof(VERBOSE_LOG_SET_DATE);

    /// <summary>
    /// The key ends with the type's short name, so Camera gives "FIRST_TIME_USE_PERMISSION_Camera".
    /// </summary>
    public bool CheckFirstTimeUse(Type permissionType) => CheckFirstTimeKey($"{FIRST_TIME_USE_KEY_BASE}_{permissionType.Name}");

    public string GetDeviceId()
    {
        // A missing or empty id is replaced by a new GUID that is saved, so later calls return the
        // same value.
        var deviceId = GetString(DEVICE_ID_KEY, null);

        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = Guid.NewGuid().ToString();
            SetString(DEVICE_ID_KEY, deviceId);
        }

        return deviceId;
    }

    public LogEventLevel LogLevel
    {
        get => GetEnum(LOG_LEVEL, LogEventLevel.Warning);
        set => SetEnum(LOG_LEVEL, value);
    }

    public DateTime? VerboseLoggingSetDate
    {
        get => GetDateTime(VERBOSE_LOG_SET_DATE, DateTime.MinValue);
        set => SetDateTime(VERBOSE_LOG_SET_DATE, value);
    }

    /// <summary>
    /// Returns true the first time a key is read and stores false at once, so every later call
    /// returns false.
    /// </summary>
    bool CheckFirstTimeKey(string key)
    {
        var firstTimeUse = GetBool(key, true);
        if (firstTimeUse)
            SetBool(key, false);

        return firstTimeUse;
    }

    bool GetBool(string key, bool defaultValue) => Preferences.Get(key, defaultValue);
    void SetBool(string key, bool value) => Preferences.Set(key, value);
    string GetString(string key, string defaultValue) => Preferences.Get(key, defaultValue);
    void SetString(string key, string value) => Preferences.Set(key, value);
    TEnum GetEnum<TEnum>(string key, TEnum defaultValue) where TEnum : struct
    {
        var value = defaultValue;

        // A stored string that does not parse falls back to the default. With nothing stored, the
        // default's own name is parsed.
        if (Enum.TryParse<TEnum>(GetString(key, value.ToString()), out var enumValue))
            value = enumValue;

        return value;
    }
    void SetEnum<TEnum>(string key, TEnum enumValue) where TEnum : struct => SetString(key, enumValue.ToString());

    DateTime? GetDateTime(string key, DateTime defaultValue)
    {
        // An absent key means no date, and writing null removes the key, so null round-trips.
        if (!Preferences.ContainsKey(key))
            return null;

        return Preferences.Get(key, defaultValue);
    }

    void SetDateTime(string key, DateTime? value)
    {
        if (!value.HasValue)
        {
            Preferences.Remove(key);
            return;
        }

        Preferences.Set(key, value.Value);
    }
}
