/*
 * Measures the width the given text would take when displayed.
 */
namespace Lightning.MAUI.Core.Framework.Helpers
{
    public interface IViewHelper
    {
        double GetTextViewWidth(string text);
    }
}
