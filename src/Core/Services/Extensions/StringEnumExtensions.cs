using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Services.Extensions;

/// <summary>
/// Reads the enum value a server string names.
/// </summary>
public static class StringEnumExtensions
{
    /// <summary>
    /// Matches the [Description] text first, then the member name or number (both ignoring case);
    /// null or an unknown text gives default(TEnum).
    /// </summary>
    public static TEnum ToEnumValue<TEnum>(this string value) where TEnum : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return default;
        }

        foreach (TEnum member in Enum.GetValues<TEnum>())
        {
            if (string.Equals(member.GetDescription(), value.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return member;
            }
        }

        return Enum.TryParse(value.Trim(), true, out TEnum result) ? result : default;
    }
}
