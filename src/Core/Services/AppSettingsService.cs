/*
 * Combines device settings with application settings fetched from a remote client and with the
 * user's log preferences. The remote settings load once, lazily, on the first read of
 * CoreApplicationSettings, by running the client call synchronously through the legacy dispatcher.
 * A failed call is replaced by defaults of build version 1. Those settings drive the forced-update
 * check and the time limit on verbose logging.
 */
using System;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.DataProvider;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Core.Services.Contracts;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public sealed class AppSettingsService : IAppSettingsService
{
    private readonly Lazy<CoreApplicationSettings> _lazyCoreAppSettings;
    private readonly IAppSettingsClient _appSettingsClient;
    private readonly ISettingsService _userSettings;
    private readonly ILegacyThreadDispatcher _legacyThreadDispatcher;
    private readonly ITimeProvider _timeProvider;
    private readonly ILogger<AppSettingsService> _log;

    public AppSettingsService(IAppSettings appSettings,
        IAppSettingsClient appSettingsClient,
        ISettingsService userSettings,
        ILegacyThreadDispatcher legacyThreadDispatcher,
        ITimeProvider timeProvider,
        ILogger<AppSettingsService> logProvider)
    {
        AppSettings = appSettings;
        _appSettingsClient = appSettingsClient;
        _userSettings = userSettings;
        _legacyThreadDispatcher = legacyThreadDispatcher;
        _timeProvider = timeProvider;
        _log = logProvider;
        // With Lazy's default thread-safe mode, GetCoreAppSettings runs once even under concurrent
        // reads, and if it throws, the same exception is rethrown on every later access.
        _lazyCoreAppSettings = new Lazy<CoreApplicationSettings>(this.GetCoreAppSettings);
    }

    public IAppSettings AppSettings { get; }

    public CoreApplicationSettings CoreApplicationSettings => _lazyCoreAppSettings.Value;

    public bool IsUpdateAvailable => false;

    /// <summary>
    /// For example, a build number that fell back to 0, checked against the fallback minimum of 1,
    /// reports an update as required.
    /// </summary>
    public bool IsUpdateRequired => this.AppSettings.BuildNumber < this.CoreApplicationSettings.MinimumBuildVersion;

    public LogEventLevel LogLevel
    {
        get
        {
            // The verbose timeout is applied before returning, so an expired Verbose level comes
            // back as Warning.
            this.ResetLogLevel();
            return _userSettings.LogLevel;
        }
        set
        {
            using (_log.LogInOut(() => $"Setting Log Level to: {value}, Previous Level: {_userSettings.LogLevel}, Verbose Date: {_userSettings.VerboseLoggingSetDate}"))
            {
                _userSettings.LogLevel = value;
                this.ResetLogLevel();
            }
        }
    }

    /// <summary>
    /// The first time Verbose is seen, the current time is stamped. For example, with a 30-minute
    /// limit and a stamp at 10:00, any read from 10:30 onward resets the level to Warning. Any
    /// other level clears a leftover stamp so that the next switch to Verbose starts a fresh
    /// window.
    /// </summary>
    private void ResetLogLevel()
    {
        if (_userSettings.LogLevel == LogEventLevel.Verbose)
        {
            if (_userSettings.VerboseLoggingSetDate == null)
            {
                _userSettings.VerboseLoggingSetDate = _timeProvider.LocalNow;
            }

            // Reads CoreApplicationSettings, so in Verbose mode a log level access can trigger the
            // first, blocking remote fetch.
            if (_timeProvider.Now - _userSettings.VerboseLoggingSetDate.Value >= TimeSpan.FromMinutes(this.CoreApplicationSettings.VerboseLogResetTime))
            {
                _userSettings.LogLevel = LogEventLevel.Warning;
                _userSettings.VerboseLoggingSetDate = null;
            }
        }
        else if(_userSettings.VerboseLoggingSetDate != null)
        {
            _userSettings.VerboseLoggingSetDate = null;
        }
    }

    private CoreApplicationSettings GetCoreAppSettings()
    {
        CoreApplicationSettings coreApplicationSettings;
        var appSettings = _legacyThreadDispatcher.RunTaskSynchronously(() => _appSettingsClient.GetApplicationSettings());

        if (appSettings.Status == Shared.Enums.ServiceResultStatus.Success)
        {
            coreApplicationSettings = appSettings.Payload;
        }
        else
        {
            coreApplicationSettings = new CoreApplicationSettings
            {
                MinimumBuildVersion = 1,
                LatestBuildVersion = 1,
            };
        };

        // The Play Store link replaces any download URL from the server or from the fallback.
        if (AppSettings.UsePlayStore)
        {
            coreApplicationSettings.ApplicationDownloadUrl = this.AppSettings.PlayStoreUrl;
        }

        return coreApplicationSettings;
    }
}
