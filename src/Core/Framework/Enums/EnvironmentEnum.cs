/*
 * Environments the app can be configured for; Debug is zero, the default.
 */
namespace Lightning.MAUI.Core.Framework.Enums
{
    public enum EnvironmentEnum
    {
        Debug,
        Dev,
        QA,
        UAT,
        Prod
    }
}
