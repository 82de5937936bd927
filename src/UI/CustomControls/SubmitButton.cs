using Lightning.MAUI.Resources;

namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// The wide green button that submits a page. Its text is "Submit" unless set.
/// </summary>
public class SubmitButton : Button
{
    public SubmitButton()
    {
        Text = AppResources.Submit;
        BackgroundColor = Color.FromArgb("#89C540");
        TextColor = Colors.White;
        FontSize = 16;
        FontAttributes = FontAttributes.Bold;
        CornerRadius = 4;
        HeightRequest = 50;
    }
}
