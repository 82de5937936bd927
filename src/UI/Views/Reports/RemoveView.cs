/*
 * Report row for an added item. A cancel image in column 0 runs the bindable TapCommand, and a
 * hidden error image in column 1 follows IsErrorImageVisible. The value layout comes from
 * BaseValueView, and both bindable values are copied onto their controls in OnPropertyChanged.
 */
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Report row of an added item: a remove button in column 0 runs <see cref="TapCommand"/>.
/// </summary>
public sealed class RemoveView : BaseValueView
{
    public static readonly BindableProperty TapCommandProperty =
        BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(RemoveView));

    public static readonly BindableProperty IsErrorImageVisibleProperty =
        BindableProperty.Create(nameof(IsErrorImageVisible), typeof(bool), typeof(RemoveView), false);

    private readonly TapGestureRecognizer _tap;
    private readonly Image _errorImage;

    public RemoveView()
    {
        _tap = new TapGestureRecognizer();

        // The recognizer is attached to the cancel image only, so tapping elsewhere on the row
        // does not remove the item. The -3 left margin pulls the 22-wide icon slightly outward.
        this.Add(new Image
            {
                Source = "cancel",
                WidthRequest = 22,
                HeightRequest = 22,
                Margin = new Thickness(-3, 0, 12, 0),
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = { _tap }
            },
            0, 0);

        // Right-aligned in column 1 and hidden until IsErrorImageVisible turns true.
        _errorImage = new Image { Source = "error", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        this.Add(_errorImage, 1, 0);
    }

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    public bool IsErrorImageVisible
    {
        get => (bool)GetValue(IsErrorImageVisibleProperty);
        set => SetValue(IsErrorImageVisibleProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = default)
    {
        base.OnPropertyChanged(propertyName);

        // Setting TapCommand swaps the recognizer's command at once. A null command leaves the
        // cancel image tappable but doing nothing.
        if (propertyName == TapCommandProperty.PropertyName)
            _tap.Command = TapCommand;
        else if (propertyName == IsErrorImageVisibleProperty.PropertyName)
            _errorImage.IsVisible = IsErrorImageVisible;
    }
}
