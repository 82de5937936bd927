/*
 * Platform hook that shows the on-screen keyboard when called.
 */
namespace Lightning.MAUI.Core.Framework.Helpers
{
    public interface IKeyboardHelper
    {
        void ShowKeyboard();
    }
}
