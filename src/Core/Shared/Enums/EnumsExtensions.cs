/*
 * Maps enum values to display text from their Description attribute, falling back to the member
 * name, and caches each result for the whole process.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

namespace Lightning.MAUI.Core.Shared.Enums;

public static class EnumsExtensions
{
    private static readonly ConcurrentDictionary<string, string> DescriptionCache = new();

    public static string GetDescription(this Enum e)
    {
        string key = e.GetType().FullName + "." + e.ToString();

        return DescriptionCache.GetOrAdd(
            key,
            _ =>
            {
                var enumValue = e.ToString();
                var field = e.GetType().GetField(enumValue);
                // Flag combinations like "A, B" and undefined numbers match no field, so the
                // ToString text is returned.
                return (field?.GetCustomAttribute<DescriptionAttribute>(false)?.Description ?? enumValue);
            });
    }

    public static bool Is(this Enum e, string name)
        => GetDescription(e).Equals(name);
}
