/*
 * Report area row built on BaseAreaView, which supplies the icon and title. It adds a status label
 * in column 2 and an error image in column 1. Status text, status colour and error visibility are
 * bindable, and each is copied onto its control when it changes.
 */
namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Report area row: icon and title of <see cref="BaseAreaView"/>, a coloured status text and an
/// error image.
/// </summary>
public sealed class ReportAreaView : BaseAreaView
{
    /// <summary>
    /// Status starts as an empty string and StatusColor as black, so an unbound row shows no status
    /// text.
    /// </summary>
    public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(string), typeof(ReportAreaView), string.Empty);
    public static readonly BindableProperty StatusColorProperty = BindableProperty.Create(nameof(StatusColor), typeof(Color), typeof(ReportAreaView), Colors.Black);
    public static readonly BindableProperty IsErrorImageVisibleProperty = BindableProperty.Create(nameof(IsErrorImageVisible), typeof(bool), typeof(ReportAreaView), false);

    private readonly Label _statusLabel;
    private readonly Image _errorImage;

    public ReportAreaView() : this(true)
    {
    }

    /// <summary>
    /// hasEdit is passed straight to BaseAreaView. The parameterless constructor used from XAML
    /// passes true.
    /// </summary>
    public ReportAreaView(bool hasEdit) : base(hasEdit)
    {
        _statusLabel = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(6, 0, 10, 0) };
        _errorImage = new Image { Source = "error", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = false };

        // The error image shares column 1 with the base content, aligned to the end. The status
        // label sits in column 2, with a margin of 6 before it and 10 after it.
        this.Add(_errorImage, 1, 0);
        this.Add(_statusLabel, 2, 0);
    }

    public string Status
    {
        get => (string)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    public Color StatusColor
    {
        get => (Color)GetValue(StatusColorProperty);
        set => SetValue(StatusColorProperty, value);
    }

    public bool IsErrorImageVisible
    {
        get => (bool)GetValue(IsErrorImageVisibleProperty);
        set => SetValue(IsErrorImageVisibleProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Each property updates only its own control. Changing the colour alone recolours the
        // existing text without resetting it.
        if (propertyName == StatusProperty.PropertyName)
            _statusLabel.Text = Status;
        else if (propertyName == StatusColorProperty.PropertyName)
            _statusLabel.TextColor = StatusColor;
        else if (propertyName == IsErrorImageVisibleProperty.PropertyName)
            _errorImage.IsVisible = IsErrorImageVisible;
    }
}
