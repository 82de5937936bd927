/*
 * The tolerance is exclusive, so a difference exactly equal to it does not count as equal.
 */
namespace Lightning.MAUI.Core.Framework.Extensions;

public static class DoubleExtensions
{
    private const double DEFAULT_TOLERANCE = 0.001;

    public static bool AreEqual(this double first, double second, double tolerance = DEFAULT_TOLERANCE)
    {
        return Math.Abs(first - second) < tolerance;
    }
}
