using Lightning.MAUI.Resources.Styles;
using Lightning.MAUI.UI.Extensions;
using Microsoft.Maui.Controls.Shapes;

namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Report row with a status dot in column 0, the value and edit arrow of <see cref="BaseValueView"/>
/// and an error image beside the title.
/// </summary>
public class DotView : BaseValueView
{
    public static readonly BindableProperty IsErrorImageVisibleProperty =
        BindableProperty.Create(nameof(IsErrorImageVisible), typeof(bool), typeof(DotView), false);

    private readonly Ellipse _dot;
    private readonly Image _errorImage;

    public DotView() : this(true, true)
    {
    }

    public DotView(bool hasStatusDot, bool hasEditIcon) : this(hasStatusDot, hasEditIcon, true)
    {
    }

    /// <summary>
    /// hasStatusDot adds the status dot, hasEditIcon the edit arrow,
    /// hasValue the value label.
    /// </summary>
    public DotView(bool hasStatusDot, bool hasEditIcon, bool hasValue) : base(hasEditIcon, hasValue)
    {
        if (hasStatusDot)
        {
            _dot = new Ellipse { WidthRequest = 10, HeightRequest = 10, Margin = new Thickness(0, 0, 12, 0), VerticalOptions = LayoutOptions.Center, Fill = BaseTheme.GraySeparator };
            this.Add(_dot, 0, 0);
        }

        _errorImage = new Image { Source = "error", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        this.Add(_errorImage, 1, 0);
    }

    public bool IsErrorImageVisible
    {
        get => (bool)GetValue(IsErrorImageVisibleProperty);
        set => SetValue(IsErrorImageVisibleProperty, value);
    }

    /// <summary>
    /// A bordered box of the given width for an entry placed in the row.
    /// </summary>
    protected Border CreateEntryContainer(double widthRequest)
    {
        return new Border
        {
            WidthRequest = widthRequest,
            Stroke = BaseTheme.GraySeparator,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 5 },
            Padding = new Thickness(5, 0),
            VerticalOptions = LayoutOptions.Center
        };
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = default)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == IsErrorImageVisibleProperty.PropertyName)
        {
            _errorImage.IsVisible = IsErrorImageVisible;
        }
        else if (_dot is not null && propertyName == StatusProperty.PropertyName)
        {
            _dot.Fill = Status.IsComplete() ? BaseTheme.AlvonexGreen : Status.IsInProgress() ? BaseTheme.AlvonexOrange : BaseTheme.GraySeparator;
        }
    }
}
