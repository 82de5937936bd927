namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// A button whose text may be limited to a number of lines.
/// </summary>
public class ExtendedButton : Button
{
    public static readonly BindableProperty LinesProperty = BindableProperty.Create(
        nameof(Lines), typeof(int), typeof(ExtendedButton), 0,
        propertyChanged: (bindable, _, newValue) =>
            ((ExtendedButton)bindable).LineBreakMode = (int)newValue == 1 ? LineBreakMode.TailTruncation : LineBreakMode.WordWrap);

    /// <summary>
    /// The number of text lines; 1 truncates the text, 0 leaves it unlimited.
    /// </summary>
    public int Lines
    {
        get => (int)GetValue(LinesProperty);
        set => SetValue(LinesProperty, value);
    }
}
