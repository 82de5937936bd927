/*
 * Shared toast timing constants: a delay before checking for the next toast, plus a short and a
 * long display length.
 */
namespace Lightning.MAUI.Core.Plugins.Dialogs;

public static class DialogConstants
{
    public const int TOAST_CHECK_NEXT_DELAY = 100;

    public const int TOAST_SHORT_LENGTH = 2000;

    public const int TOAST_LONG_LENGTH = 3500;
}
