/*
 * Counts the digits after the decimal point in the invariant string, so scale counts: 1.50m gives
 * 2, 5m gives 0, and null gives 0.
 */
using System.Globalization;

namespace Lightning.MAUI.Core.Framework.Extensions;

public static class DecimalExtensions
{
    public static int GetPrecision(this decimal decimalValue)
    {
        return decimalValue.GetPrecisionInternal();
    }

    public static int GetPrecision(this decimal? decimalValue)
    {
        return decimalValue.GetValueOrDefault().GetPrecisionInternal();
    }

    private static int GetPrecisionInternal(this decimal decimalValue)
    {
        var decStringSplit = decimalValue.ToString(CultureInfo.InvariantCulture).Split('.');
        return decStringSplit.Length != 2 ? 0 : decStringSplit[1].Length;
    }
}
