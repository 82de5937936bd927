/*
 * Grid-based cell that loads its XAML layout when constructed and exposes a command and a command
 * parameter as bindable properties, so a page can set or bind both.
 */
using Lightning.MAUI.Core.Model;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Gallery;
public sealed partial class ClaimGalleryReorderingViewCell : Grid
{
    public ClaimGalleryReorderingViewCell()
    {
        // Builds the child elements declared in the XAML.
        InitializeComponent();
    }

    /// <summary>
    /// No default value is given, so the property starts as null.
    /// </summary>
    public static readonly BindableProperty ReorderContextCommandProperty = BindableProperty.Create(
        nameof(ReorderContextCommand), typeof(ICommand), typeof(ClaimGalleryReorderingViewCell));

    public ICommand ReorderContextCommand
    {
        get { return (ICommand)GetValue(ReorderContextCommandProperty); }
        set { SetValue(ReorderContextCommandProperty, value); }
    }

    /// <summary>
    /// Typed as object so any value can travel with the command.
    /// </summary>
    public static readonly BindableProperty ReorderContextCommandParameterProperty = BindableProperty.Create(
                        nameof(ReorderContextCommandParameter), typeof(object), typeof(ClaimGalleryReorderingViewCell));

    public object ReorderContextCommandParameter
    {
        get { return GetValue(ReorderContextCommandParameterProperty); }
        set { SetValue(ReorderContextCommandParameterProperty, value); }
    }
}
