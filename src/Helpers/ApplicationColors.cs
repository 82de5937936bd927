/*
 * Defines a shared blue used for navigation, with RGB values 0, 143 and 200.
 */
namespace Lightning.MAUI.Helpers
{
    public static class ApplicationColors
    {
        public static readonly Color privaliabluenav = Color.FromRgb(0, 143, 200);
    }
}
