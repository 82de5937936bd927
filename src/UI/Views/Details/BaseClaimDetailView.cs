/*
 * Base grid for claim detail rows. The constructor builds a fixed 44-high first row and an
 * auto-sized second row over four columns, and adds the error label and a separator. Subclasses
 * then place the protected title, pending and edit images, or the lazily built
 * EditNavOPendingGrid, where they need them. Title and ErrorMessage are bindable and are pushed
 * into their labels from OnPropertyChanged.
 */
using Lightning.MAUI.Resources.Styles;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.UI.Views.Details;

/// <summary>
/// Base row of the claim detail pages: a title in columns 1-2, a value in column 3, a pending or
/// edit image, an inline error message under the row and a bottom separator.
/// </summary>
public abstract class BaseClaimDetailView : Grid
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseClaimDetailView), string.Empty);
    public static readonly BindableProperty IsPendingProperty = BindableProperty.Create(nameof(IsPending), typeof(bool), typeof(BaseClaimDetailView), false);
    public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(BaseClaimDetailView), string.Empty);

    protected readonly Label TitleLabel;
    protected readonly Image PendingImage;
    protected readonly Image EditNavImage;
    private readonly Label _errorLabel;
    private View _editNavOrPendingGrid;

    protected ILogger Logger { get; }

    protected BaseClaimDetailView()
    {
        // Logger stays null when App.ServiceProvider is not yet set, so any code that uses it has
        // to allow for null.
        Logger = App.ServiceProvider?.GetService<ILogger<BaseClaimDetailView>>();

        BackgroundColor = Colors.White;
        MinimumHeightRequest = 44;
        Padding = new Thickness(15, 0, 15, 0);
        RowSpacing = 0;
        ColumnSpacing = 0;
        // The first row keeps every row at least 44 high. The second row is Auto, so it takes
        // space only while the hidden-by-default error label is shown.
        RowDefinitions = new RowDefinitionCollection
        {
            new() { Height = new GridLength(44) },
            new() { Height = GridLength.Auto }
        };
        // Column 1 is Star and absorbs the remaining width, so the Auto columns 0, 2 and 3 size to
        // whatever subclasses put in them.
        ColumnDefinitions = new ColumnDefinitionCollection
        {
            new() { Width = GridLength.Auto },
            new() { Width = GridLength.Star },
            new() { Width = GridLength.Auto },
            new() { Width = GridLength.Auto }
        };

        TitleLabel = new Label { VerticalOptions = LayoutOptions.Center, TextColor = Colors.Black, FontSize = 17, LineBreakMode = LineBreakMode.TailTruncation };
        PendingImage = new Image { Source = "clock", WidthRequest = 15, HeightRequest = 15, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        EditNavImage = new Image { Source = "disclosure_indicator", WidthRequest = 8, HeightRequest = 13, VerticalOptions = LayoutOptions.Center };
        _errorLabel = new Label { TextColor = BaseTheme.Tomato, FontSize = 12, IsVisible = false, Margin = new Thickness(0, 0, 0, 5) };

        // The error label goes in the second row, under the title.
        this.AddWithSpan(_errorLabel, 1, 1, 1, 3);
        // The separator spans both rows and all four columns and aligns to the bottom. Its -15
        // horizontal margin cancels the grid's 15 side padding, so the line runs edge to edge.
        this.AddWithSpan(new BoxView { Color = BaseTheme.GraySeparator, HeightRequest = 1, VerticalOptions = LayoutOptions.End, Margin = new Thickness(-15, 0) }, 0, 0, 2, 4);
    }

    /// <summary>
    /// The edit arrow and the pending image stacked in one cell; built on first use so views that
    /// place the two images themselves never create it.
    /// </summary>
    protected View EditNavOPendingGrid => _editNavOrPendingGrid ??= new Grid { VerticalOptions = LayoutOptions.Center, Children = { EditNavImage, PendingImage } };

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool IsPending
    {
        get => (bool)GetValue(IsPendingProperty);
        set => SetValue(IsPendingProperty, value);
    }

    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Other property names only reach the base handler. Title and ErrorMessage are copied by
        // hand, since the labels are not bound.
        if (propertyName == TitleProperty.PropertyName)
        {
            TitleLabel.Text = Title;
        }
        else if (propertyName == ErrorMessageProperty.PropertyName)
        {
            _errorLabel.Text = ErrorMessage;
            // Visibility follows the text. For example, "Required" shows the label and grows the
            // second row, while null or "" hides it and the row collapses back to 44.
            _errorLabel.IsVisible = !string.IsNullOrEmpty(ErrorMessage);
        }
    }
}
