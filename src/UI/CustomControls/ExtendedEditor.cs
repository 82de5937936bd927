namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// An editor that can be made read-only for showing long text.
/// </summary>
public class ExtendedEditor : Editor
{
    public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(
        nameof(IsEditable), typeof(bool), typeof(ExtendedEditor), true,
        propertyChanged: (bindable, _, newValue) => ((ExtendedEditor)bindable).IsReadOnly = !(bool)newValue);

    /// <summary>
    /// False makes the text read-only.
    /// </summary>
    public bool IsEditable
    {
        get => (bool)GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }
}
