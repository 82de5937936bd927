/*
 * Presents a menu item as a field report entry with its command, icon and text, taken once at
 * construction. Only the error-image flag changes afterwards.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.Core.ViewModels.Gallery;

public sealed class FieldReportMenuItemViewModel : ObservableObject, IFieldReportItem
{
    private bool _isErrorImageVisible;

    public FieldReportMenuItemViewModel(MenuItem menuItem, string? iconUrl = null)
    {
        Command = menuItem.Command;
        // A non-null iconUrl overrides the menu item's own image source.
        IconUrl = iconUrl ?? menuItem.IconImageSource;
        Text = menuItem.Text;
    }

    public ICommandExt Command { get; }

    public string IconUrl { get; }

    public string Text { get; }

    public bool IsErrorImageVisible
    {
        get => _isErrorImageVisible;
        // SetProperty raises PropertyChanged only when the value actually changes.
        set => SetProperty(ref _isErrorImageVisible, value);
    }
}
