using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// The red inline error text under an input; hidden while it has no text.
/// </summary>
public class ErrorMessage : Label
{
    public ErrorMessage()
    {
        TextColor = BaseTheme.Tomato;
        FontSize = 13;
        IsVisible = false;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == TextProperty.PropertyName)
            IsVisible = !string.IsNullOrEmpty(Text);
    }
}
