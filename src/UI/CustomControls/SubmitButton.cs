using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// The wide green button that submits a page. Its text is "Submit" unless set; a Style set on it
/// replaces the default look.
/// </summary>
public class SubmitButton : Button
{
    static readonly Style DefaultStyle = new(typeof(SubmitButton))
    {
        Setters =
        {
            new Setter { Property = BackgroundColorProperty, Value = BaseTheme.AlvonexGreen },
            new Setter { Property = TextColorProperty, Value = Colors.White },
            new Setter { Property = FontSizeProperty, Value = 16d },
            new Setter { Property = FontAttributesProperty, Value = FontAttributes.Bold },
            new Setter { Property = CornerRadiusProperty, Value = 4 },
            new Setter { Property = HeightRequestProperty, Value = 50d },
        }
    };

    public SubmitButton()
    {
        Text = AppResources.Submit;
        Style = DefaultStyle;
    }
}
