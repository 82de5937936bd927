using System.Text.RegularExpressions;

namespace Lightning.MAUI.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Joins the items with ", ".
    /// </summary>
    public static string AsCommaString(this IEnumerable<string> source) => string.Join(", ", source);

    /// <summary>
    /// "LikeNew" gives "Like New"; a run of capitals stays together ("NAValue" gives "NA Value").
    /// </summary>
    public static string SplitCamelCase(this string value)
        => Regex.Replace(value ?? string.Empty, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
}
