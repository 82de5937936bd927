/*
 * Field report menu row. It extends ImageNavigateView, which supplies the image, title and arrow,
 * and adds a hidden error image in column 2 that follows the bindable IsErrorImageVisible.
 */
using Lightning.MAUI.UI.Views.Details;

namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Field report menu row: image, title and arrow of <see cref="ImageNavigateView"/> plus an error
/// image.
/// </summary>
public sealed class ReportNavigateView : ImageNavigateView
{
    public static readonly BindableProperty IsErrorImageVisibleProperty = BindableProperty.Create(nameof(IsErrorImageVisible), typeof(bool), typeof(ReportNavigateView), false);

    private readonly Image _errorImage;

    public ReportNavigateView()
    {
        _errorImage = new Image { Source = "error", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        // Right-aligned in column 2 at 20x20. It stays hidden until the property is set to true.
        this.Add(_errorImage, 2, 0);
    }

    public bool IsErrorImageVisible
    {
        get => (bool)GetValue(IsErrorImageVisibleProperty);
        set => SetValue(IsErrorImageVisibleProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == IsErrorImageVisibleProperty.PropertyName)
            _errorImage.IsVisible = IsErrorImageVisible;
    }
}
