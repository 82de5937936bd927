/*
 * Detail row with the title across columns 1-2 and a round image button in column 3. The bindable
 * ButtonImage and TapCommand are pushed onto the inner image and tap recognizer from
 * OnPropertyChanged, so bindings set after construction take effect.
 */
using Lightning.MAUI.Core.Extensions;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Details;

/// <summary>
/// Detail row with a round image button in column 3 that runs <see cref="TapCommand"/>.
/// </summary>
public class ButtonView : BaseClaimDetailView
{
    public static readonly BindableProperty ButtonImageProperty = BindableProperty.Create(nameof(ButtonImage), typeof(string), typeof(ButtonView), string.Empty);
    public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(ButtonView));

    private readonly Image _buttonImage;
    private readonly TapGestureRecognizer _tap;

    protected readonly View ButtonFrame;

    public ButtonView()
    {
        _buttonImage = new Image { WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        _tap = new TapGestureRecognizer();

        // Width and height of 34 with a corner radius of 17 (half of 34) make the border a circle.
        // The tap recognizer sits on the border, so only the button reacts, not the whole row.
        ButtonFrame = new Border
        {
            WidthRequest = 34,
            HeightRequest = 34,
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 17 },
            BackgroundColor = Lightning.MAUI.Resources.Styles.BaseTheme.AlvonexGrey4,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            Content = _buttonImage,
            GestureRecognizers = { _tap }
        };

        // If adding the title throws, the button is not added either. The exception is only
        // logged, so construction still completes.
        try
        {
            this.AddWithSpan(TitleLabel, 0, 1, 1, 2);
            this.Add(ButtonFrame, 3, 0);
        }
        catch (Exception ex)
        {
            Logger.LogException(nameof(BaseClaimDetailView), nameof(Exception), ex);
        }
    }

    public string ButtonImage
    {
        get => (string)GetValue(ButtonImageProperty);
        set => SetValue(ButtonImageProperty, value);
    }

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // ButtonImage is assigned as a raw string source, unlike ActionView's title image, which
        // goes through ImageHelper.
        if (propertyName == ButtonImageProperty.PropertyName)
            _buttonImage.Source = ButtonImage;
        else if (propertyName == TapCommandProperty.PropertyName)
            _tap.Command = TapCommand;
    }
}
