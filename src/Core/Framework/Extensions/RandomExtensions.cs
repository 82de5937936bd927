using System.Globalization;

namespace Lightning.MAUI.Core.Framework.Extensions;

public static class RandomExtensions
{
    /// <summary>
    /// Gets the next <see langword="decimal"/> value.
    /// </summary>
    /// <param name="random"><see cref="Random"/> object.</param>
    /// <param name="precision">Precision after floating point.</param>
    /// <returns>
    /// Returns a decimal value that represents a random number.
    /// </returns>
    public static decimal NextDecimal(this Random random, int? precision = null)
    {
        return random.NextDecimal(null, null, precision);
    }

    /// <summary>
    /// Gets the next <see langword="decimal"/> value.
    /// </summary>
    /// <param name="random"><see cref="Random"/> object.</param>
    /// <param name="minValue">Minimum decimal value.</param>
    /// <param name="precision">Precision after floating point.</param>
    /// <returns>
    /// Returns a decimal value that represents a random number.
    /// </returns>
    public static decimal NextDecimal(this Random random, decimal minValue, int? precision = null)
    {
        return random.NextDecimal(minValue, null, precision);
    }

    /// <summary>
    /// Gets the next <see langword="decimal"/> value.
    /// </summary>
    /// <param name="random"><see cref="Random"/> object.</param>
    /// <param name="minValue">Minimum decimal value.</param>
    /// <param name="maxValue">Maximum decimal value.</param>
    /// <param name="precision">Precision after floating point - Null is Max Precision.</param>
    /// <returns>
    /// Returns a decimal value that represents a random number.
    /// </returns>
    /// <exception cref="ArgumentException">minValue is larger than maxValue.</exception>
    public static decimal NextDecimal(this Random random, decimal? minValue = null, decimal? maxValue = null, int? precision = null)
    {
        // A null minimum becomes a random non-negative int.
        minValue ??= random.Next();
        // A null maximum is drawn from [minValue, int.MaxValue). The cast drops any fraction of
        // minValue and throws OverflowException when minValue is outside the int range.
        maxValue ??= random.Next((int)minValue.Value, int.MaxValue);

        if (minValue > maxValue)
        {
            throw new ArgumentException("minValue is larger than maxValue");
        }

        // The result is in [min, max) because NextDouble is in [0, 1). For example, min 10, max 20
        // and a draw of 0.25 give 12.5.
        var result = (decimal)random.NextDouble() * (maxValue.Value - minValue.Value) + minValue.Value;
        result = result.GetResultForPrecision(precision);
        return result;
    }

    /// <summary>
    /// Truncates rather than rounds: 12.3456 with precision 2 gives 12.34. A negative precision
    /// makes Substring throw.
    /// </summary>
    private static decimal GetResultForPrecision(this decimal result, int? precision)
    {
        if (!precision.HasValue)
        {
            return result;
        }

        var currentPrecision = result.GetPrecision();
        if (currentPrecision <= precision)
        {
            return result;
        }

        var stringSplit = result.ToString(CultureInfo.InvariantCulture).Split('.');
        if (precision == 0)
        {
            // Keeps only the integer part, which drops the fraction toward zero: -3.7 gives -3.
            return decimal.Parse(stringSplit[0], CultureInfo.InvariantCulture);
        }

        var arraySection = stringSplit[1].Substring(0, precision.Value);
        result = decimal.Parse(stringSplit[0] + "." + arraySection, CultureInfo.InvariantCulture);
        return result;
    }
}
