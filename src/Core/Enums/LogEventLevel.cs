/*
 * Log severities declared in alphabetical rather than severity order, so comparing their numeric
 * values does not rank them.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum LogEventLevel
    {
        Debug,
        Error,
        Fatal,
        Information,
        Verbose,
        Warning
    }
}
