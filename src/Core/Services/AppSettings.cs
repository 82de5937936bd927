/*
 * Reads the running Android app's package version data and its compiled string and boolean
 * resources through the application context. Package lookups swallow any exception and fall back
 * to an empty string or zero. Resource reads go through one generic helper, which throws when
 * resources are unavailable or the requested type is not string or bool.
 */
using System;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Provider;
using Lightning.MAUI.Core.Framework.Enums;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.ViewModels;

namespace Lightning.MAUI.Core.Services;

public class AppSettings : IAppSettings
{
    private const string PLAY_STORE_URL = "https://play.google.com/store/apps/details?id=";

    private readonly IPlatformProvider _platformProvider;

    private Android.Content.Context Context => Android.App.Application.Context;

    public AppSettings(IPlatformProvider platformProvider)
    {
        _platformProvider = platformProvider;
    }

    public string Version
    {
        get
        {
            // Stays empty when the package manager or name is missing or the lookup throws, but a
            // package with no version name yields null.
            var version = string.Empty;

            try
            {
                if (Context.PackageManager != null
                    && Context.PackageName != null)
                {
                    var info = Context.PackageManager.GetPackageInfo(Context.PackageName, default(PackageInfoFlags));
                    version = info?.VersionName;
                }
            }
            catch { }

            return version;             
        }
    }
    public long BuildNumber
    {
        get
        {
            // Zero means the build number could not be read, and the update check compares this
            // value against the minimum build version.
            long versionNumber = 0;

            try
            {
                if (Context.PackageManager != null
                    && Context.PackageName != null)
                {
                    var info = Context.PackageManager.GetPackageInfo(Context.PackageName, default(PackageInfoFlags));
                    versionNumber = info?.LongVersionCode ?? 0;
                }
            }
            catch { }

            return versionNumber;
        }
    }
    public string Platform => _platformProvider.Platform;
    public EnvironmentEnum Environment
    {
        get
        {
            // Resource text that does not parse as an EnvironmentEnum name falls back to Debug
            // instead of throwing.
            if (!Enum.TryParse<EnvironmentEnum>(this.GetStringValueForResource(Resource.String.Environment), out var environment))
            {
                return EnvironmentEnum.Debug;
            }
            return environment;
        }
    }
    public string LightningClientId => this.GetStringValueForResource(Resource.String.LightningClientId);
    public string LightningClientSecret => this.GetStringValueForResource(Resource.String.LightningClientSecret);

    public bool EnableTneOffline => this.GetBooleanValueForResource(Resource.Boolean.EnableTneOffline);
    public bool UsePlayStore => this.GetBooleanValueForResource(Resource.Boolean.UsePlayStore);

    /// <summary>
    /// The package name is appended as the store link's id query value.
    /// </summary>
    public string PlayStoreUrl => PLAY_STORE_URL + Context.PackageName;

    private string GetStringValueForResource(int key)
    {
        return (string)GetValueForResource<string>(key);
    }

    private bool GetBooleanValueForResource(int key)
    {
        return (bool)GetValueForResource<bool>(key);
    }

    /// <summary>
    /// Returns the value boxed as object so the typed wrappers can cast it back. The type match is
    /// exact, so a null Resources throws before any lookup, and any type other than string or bool
    /// throws.
    /// </summary>
    private object GetValueForResource<TResult>(int key)
    {
        var type = typeof(TResult);

        if (Context.Resources == null)
        {
            throw new InvalidOperationException("Unable to get value for resource when Context.Resources are not available.");
        }

        return type switch
        {
            var t when t == typeof(string) => Context.Resources.GetString(key),
            var t when t == typeof(bool) => Context.Resources.GetBoolean(key),
            _ => throw new Exception($"Type of `{type.FullName}` is not handled.")
        };
    }
}
