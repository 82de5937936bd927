/*
 * List cell for one gallery media item. It lays out a thumbnail, a name and a description bound to
 * the item in the cell's binding context. The tap and delete commands come from the cell's own
 * bindable properties, so the list page can bind them to a page-level command while the item stays
 * the binding context. A single Delete menu item is added to or removed from ContextActions as
 * HasContextMenu changes.
 */
using System.Windows.Input;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.UI.Views.Gallery;

/// <summary>
/// Gallery list row: thumbnail, name and description of a ClaimGalleryMediaAssetModel. A tap runs
/// <see cref="TappedCommand"/>; while <see cref="HasContextMenu"/> is true a Delete context action
/// runs <see cref="DeleteCommand"/>.
/// </summary>
public sealed class ClaimGalleryViewCell : ViewCell
{
    /// <summary>
    /// The callback fires only when the value actually changes. Since the default is false, no
    /// Delete action exists until HasContextMenu first becomes true.
    /// </summary>
    public static readonly BindableProperty HasContextMenuProperty = BindableProperty.Create(nameof(HasContextMenu), typeof(bool), typeof(ClaimGalleryViewCell), false, propertyChanged: (b, _, _) => ((ClaimGalleryViewCell)b).UpdateContextActions());
    public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ClaimGalleryViewCell));
    public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(ClaimGalleryViewCell));
    public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(ClaimGalleryViewCell));
    public static readonly BindableProperty DeleteCommandParameterProperty = BindableProperty.Create(nameof(DeleteCommandParameter), typeof(object), typeof(ClaimGalleryViewCell));

    private readonly Microsoft.Maui.Controls.MenuItem _deleteAction;

    public ClaimGalleryViewCell()
    {
        var thumbnail = new Image { WidthRequest = 80, HeightRequest = 80, Aspect = Aspect.AspectFill };
        // Thumbnail bytes are turned into an image source by BytesToImageConverter. The paths here
        // and below resolve against the list item.
        thumbnail.SetBinding(Image.SourceProperty, new Binding("MediaAssetThumbnailData", converter: new Converters.BytesToImageConverter()));

        var name = new Label { TextColor = Colors.Black, FontSize = 20, FontAttributes = FontAttributes.Bold, MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation };
        name.SetBinding(Label.TextProperty, "MediaAsset.Name");

        var description = new Label { FontSize = 14, MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
        description.SetBinding(Label.TextProperty, "MediaAsset.Description");

        var tap = new TapGestureRecognizer();
        // source: this binds to the cell itself rather than the item, so the tap uses whatever
        // TappedCommand and TappedCommandParameter the cell was given.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TappedCommand), source: this));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(TappedCommandParameter), source: this));

        // The recognizer sits on the whole grid, so a tap anywhere on the row, thumbnail or text,
        // runs TappedCommand.
        var grid = new Grid
        {
            Padding = new Thickness(15, 5),
            ColumnSpacing = 10,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            GestureRecognizers = { tap }
        };
        grid.Add(thumbnail, 0, 0);
        grid.Add(new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Children = { name, description } }, 1, 0);
        View = grid;

        // A single menu item is created per cell and reused. UpdateContextActions only adds or
        // removes this instance, and the cell-sourced bindings keep it pointing at the current
        // DeleteCommand.
        _deleteAction = new Microsoft.Maui.Controls.MenuItem { Text = AppResources.Delete, IsDestructive = true };
        _deleteAction.SetBinding(Microsoft.Maui.Controls.MenuItem.CommandProperty, new Binding(nameof(DeleteCommand), source: this));
        _deleteAction.SetBinding(Microsoft.Maui.Controls.MenuItem.CommandParameterProperty, new Binding(nameof(DeleteCommandParameter), source: this));
    }

    public bool HasContextMenu
    {
        get => (bool)GetValue(HasContextMenuProperty);
        set => SetValue(HasContextMenuProperty, value);
    }

    public ICommand TappedCommand
    {
        get => (ICommand)GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }

    public object TappedCommandParameter
    {
        get => GetValue(TappedCommandParameterProperty);
        set => SetValue(TappedCommandParameterProperty, value);
    }

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public object DeleteCommandParameter
    {
        get => GetValue(DeleteCommandParameterProperty);
        set => SetValue(DeleteCommandParameterProperty, value);
    }

    /// <summary>
    /// Contains guards against adding the instance twice. For example, true adds it, a later false
    /// removes it, and true again adds it back once. Removing when it is absent changes nothing.
    /// </summary>
    private void UpdateContextActions()
    {
        if (HasContextMenu && !ContextActions.Contains(_deleteAction))
            ContextActions.Add(_deleteAction);
        else if (!HasContextMenu)
            ContextActions.Remove(_deleteAction);
    }

}
