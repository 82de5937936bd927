/*
 * A read-only value that pairs a checked flag with the item it belongs to.
 */
namespace Lightning.MAUI.UI.Views.Reports;

public struct CheckStateEventArgs
{
    public readonly bool IsChecked;

    public readonly object Item;

    public CheckStateEventArgs(bool isChecked, object item)
    {
        IsChecked = isChecked;
        Item = item;
    }
}
