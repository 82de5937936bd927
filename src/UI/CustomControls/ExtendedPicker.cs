namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// A picker that can hide the title line above its items.
/// </summary>
public class ExtendedPicker : Picker
{
    public static readonly BindableProperty HasItemTitleProperty = BindableProperty.Create(
        nameof(HasItemTitle), typeof(bool), typeof(ExtendedPicker), true);

    /// <summary>
    /// Whether the item list shows the picker's title; true by default.
    /// </summary>
    public bool HasItemTitle
    {
        get => (bool)GetValue(HasItemTitleProperty);
        set => SetValue(HasItemTitleProperty, value);
    }
}
