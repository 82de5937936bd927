/*
 * Strict comparison: equal values are not after, and only ticks are compared, not Kind.
 */
namespace Lightning.MAUI.Core.Framework.Extensions;

public static class DateTimeExtensions
{
    public static bool IsAfter(this DateTime dateTime, DateTime compareValue)
    {
        return dateTime.CompareTo(compareValue) > 0;
    }
}
