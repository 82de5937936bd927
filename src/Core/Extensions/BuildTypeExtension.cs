/*
 * Maps each build environment to the server base address it uses and to a lowercase name. Debug,
 * Dev and QA share one address.
 */
using Lightning.MAUI.Core.Framework.Enums;

namespace Lightning.MAUI.Core.Extensions;

public static class BuildTypeExtension
{
    /// <summary>
    /// Throws ArgumentOutOfRangeException for an unlisted value, so a new environment must be added
    /// here before it is used.
    /// </summary>
    public static string ToBaseUrl(this EnvironmentEnum buildVersion)
    {
        return buildVersion switch
        {
            EnvironmentEnum.Debug => "https://qa.lightning.example",
            EnvironmentEnum.Dev => "https://qa.lightning.example",
            EnvironmentEnum.QA => "https://qa.lightning.example",
            EnvironmentEnum.Prod => "https://lightning-maui.example",
            EnvironmentEnum.UAT => "https://uat.lightning.example",
            _ => throw new ArgumentOutOfRangeException(nameof(buildVersion), buildVersion, null)
        };
    }

    /// <summary>
    /// Unlike ToBaseUrl, an unlisted value gives an empty string rather than throwing.
    /// </summary>
    public static string ToStringValue(this EnvironmentEnum buildVersion)
    {
        return buildVersion switch
        {
            EnvironmentEnum.Debug => "debug",
            EnvironmentEnum.Dev => "dev",
            EnvironmentEnum.QA => "qa",
            EnvironmentEnum.UAT => "uat",
            EnvironmentEnum.Prod => "prod",
            _ => string.Empty
        };
    }
}
