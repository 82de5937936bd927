/*
 * Loads a JSON configuration embedded in the executing assembly, then reads its "Sentry" section
 * and picks the SentryMauiOptions for one environment. LoadAssemblyConfiguration must run first,
 * because it sets AssemblyConfiguration; if it hasn't run, the Sentry loaders log and return null.
 * The bound Sentry section is cached in SentryConfiguration after the first successful bind. The
 * parameterless LoadSentryOptionsFromConfiguration takes the environment from the file and stores
 * its options in SentryEnvironmentOptions, which the DSN and debug getters fall back to.
 */
using Lightning.MAUI.Core.Framework.Enums;
using Lightning.MAUI.Core.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Sentry;
using System.IO;
using System.Reflection;
using SentryMauiOptions = Sentry.Maui.SentryMauiOptions;

namespace Lightning.MAUI.Core.Helpers;

/// <summary>
/// Configuration Helper that handles configuration loading and Sentry initialization
/// Ref: https://learn.microsoft.com/en-us/dotnet/maui/data-cloud/configuration?view=net-maui-9.0
/// Ref: https://docs.sentry.io/platforms/dotnet/guides/maui/configuration/environments/ 
/// </summary>
public class ConfigurationHelper
{
    public IConfigurationRoot? AssemblyConfiguration { get; private set; }
    public string ConfigurationFileName { get; private set; }

    public SentryConfiguration? SentryConfiguration { get; private set; }
    public EnvironmentEnum? SentryEnvironment { get; private set; }
    public SentryMauiOptions? SentryEnvironmentOptions { get; private set; }

    private readonly ILogger _logger;
    private readonly bool _buildConfigurationDebugFlag;

    public ConfigurationHelper(ILogger logger, 
        string configurationFileName)
    {
        _logger = logger;

        // This is fixed at true, and GetSentryDebugFlag returns it only when neither the passed
        // options nor the stored options exist.
        _buildConfigurationDebugFlag = true;

        ConfigurationFileName = configurationFileName;
    }

    /// <summary>
    /// Creates the configuration from an embedded resource.
    /// Ref: https://stackoverflow.com/questions/46399973/cant-load-embedded-appsettings-json-file-with-json-configuration-provider
    /// </summary>
    public IConfigurationRoot? LoadAssemblyConfiguration()
    {
        try
        {
            // Ref: https://learn.microsoft.com/en-us/aspnet/core/fundamentals/configuration/?view=aspnetcore-8.0#json-configuration-provider
            var assembly = Assembly.GetExecutingAssembly();
            // Manifest resource names carry the namespace and folder as a prefix, so the match is
            // on the suffix, ignoring case; if several resources end with the name, the first one
            // wins.
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault
                (
                    name => name.EndsWith(ConfigurationFileName, StringComparison.OrdinalIgnoreCase)
                );

            if (resourceName == null)
            {
                _logger.LogCritical("Failed to find embedded resource: " + ConfigurationFileName);
                throw new FileNotFoundException($"Embedded resource '{ConfigurationFileName}' not found.");
            }

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                _logger.LogCritical("Failed to load embedded resource stream for: " + ConfigurationFileName);
                throw new InvalidOperationException($"Could not load embedded resource stream for '{ConfigurationFileName}'.");
            }

            using var reader = new StreamReader(stream);
            var jsonContent = reader.ReadToEnd();

            // The JSON is rebuilt as an in-memory stream of its UTF-8 bytes, so the configuration
            // does not rely on the resource stream and reader, which the using declarations
            // dispose on return.
            AssemblyConfiguration = new ConfigurationBuilder()
                .AddJsonStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonContent)))
                .Build();

            return AssemblyConfiguration;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Failed to load assembly configuration from " + ConfigurationFileName);
            // Each failure is logged as critical, and the original exception still reaches the
            // caller.
            throw; // Re-throw to allow the caller to handle it
        }
    }

    public EnvironmentEnum? LoadSentryOptionsFromConfiguration()
    {
        if (!LoadSentryEnvironmentFromConfiguration())
        {
            return null;
        }

        // The null-forgiving cast holds because the loader above returns true only when
        // SentryEnvironment is non-null.
        SentryEnvironmentOptions = MapSentryEnvironmentToSentryOptions((EnvironmentEnum)SentryEnvironment!);

        return SentryEnvironment;
    }

    public SentryMauiOptions? LoadSentryOptionsFromConfiguration(EnvironmentEnum sentryEnvironment)
    {
        if (!LoadSentryConfiguration())
        {
            return null;
        }

        // This result is not stored in SentryEnvironmentOptions, so the DSN and debug getters
        // cannot fall back to it unless it is passed to them.
        var sentryEnvironmentOptions = MapSentryEnvironmentToSentryOptions(sentryEnvironment);

        return sentryEnvironmentOptions;
    }


    public string GetSentryDataSourceName(SentryMauiOptions? sentryOptions = null)
    {
        // Precedence is the argument's Dsn, then the stored options' Dsn, then an empty string.
        string sentryDataSourceName = sentryOptions?.Dsn ?? SentryEnvironmentOptions?.Dsn ?? string.Empty;

        return sentryDataSourceName;
    }

    public bool GetSentryDebugFlag(SentryMauiOptions? sentryOptions = null)
    {
        // The build flag is used only when both option objects are null, not when one of them
        // exists.
        bool sentryDebugFlag = (sentryOptions ?? SentryEnvironmentOptions)?.Debug ?? _buildConfigurationDebugFlag;

        return sentryDebugFlag;
    }

    private bool LoadSentryConfiguration()
    {
        // The section is bound once and then reused from the cache.
        if (SentryConfiguration != null)
        {
            return true;
        }

        if (AssemblyConfiguration == null)
        {
            _logger.LogCritical("@@@ Failed to load assembly configuration from " + ConfigurationFileName);
            return false;
        }

        // Use the defined configuration to bind the Sentry section to the configuration file
        SentryConfiguration = AssemblyConfiguration?
            .GetRequiredSection("Sentry")
            .Get<SentryConfiguration>();

        // GetRequiredSection above throws when the file has no "Sentry" section, so that case ends
        // in an exception, not in false.
        if (SentryConfiguration != null)
        {
            return true;
        }

        _logger.LogCritical("@@@ Failed to load Sentry configuration from " + ConfigurationFileName);
        return false;
    }

    private bool LoadSentryEnvironmentFromConfiguration()
    {
        if (!LoadSentryConfiguration())
        {
            return false;
        }

        // Determine the SentryMauiOptions options to use based on the
        // Environment defined in the Configuration File.
        if (Enum.TryParse<EnvironmentEnum>(SentryConfiguration?.Environment, true, out var bindableEnvironment))
        {
            SentryEnvironment = bindableEnvironment;
        }

        // TryParse above ignores case, so "prod" gives Prod. If parsing fails, SentryEnvironment
        // keeps its earlier value, which is null on a first call.
        if (SentryEnvironment != null)
        {
            return true;
        }

        _logger.LogCritical("@@@ Failed to bind Sentry environment from " + ConfigurationFileName);
        return false;
    }

    private SentryMauiOptions MapSentryEnvironmentToSentryOptions(EnvironmentEnum sentryEnvironment)
    {
        // Both callers reach this only after LoadSentryConfiguration succeeded, so
        // SentryConfiguration is set; any enum value not listed throws.
        var sentryEnvironmentOptions = sentryEnvironment switch
        {
            EnvironmentEnum.Dev => SentryConfiguration.Dev,
            EnvironmentEnum.QA => SentryConfiguration.Qa,
            EnvironmentEnum.Prod => SentryConfiguration.Prod,
            EnvironmentEnum.UAT => SentryConfiguration.Uat,
            _ => throw new ArgumentOutOfRangeException(nameof(sentryEnvironment), sentryEnvironment, null)
        };
        
        return sentryEnvironmentOptions;
    }
}
