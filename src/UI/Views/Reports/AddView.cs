/*
 * A tappable TitleView row that shows an "add" icon in its first cell. The whole row carries a
 * single tap recognizer. Whenever TapCommand changes, that command and TapCommandParameter are
 * copied onto the recognizer.
 */
using FFImageLoading.Maui;
using Lightning.MAUI.Helpers;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Reports;

public sealed class AddView : TitleView
{
    public static readonly BindableProperty TapCommandProperty =
        BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(AddView), default,
            BindingMode.OneWay);

    /// <summary>
    /// This is a plain property, not bindable. It reaches the recognizer only when TapCommand
    /// changes, so it must be set before TapCommand.
    /// </summary>
    public object TapCommandParameter { get; set; }

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    private readonly TapGestureRecognizer _Tap;

    public AddView()
    {
        _Tap = new TapGestureRecognizer();
        // Attaching the recognizer to the view itself makes a tap anywhere in the row run the
        // command.
        GestureRecognizers.Add(_Tap);

        this.Add(
            new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 22,
                    HeightRequest = 22,
                    Margin = new Thickness(-3, 0, 12, 0),
                    Source = ImageHelper.GetImagePath("add")
                },
            0, 0
        );
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == TapCommandProperty.PropertyName)
        {
            // The bindable property is the source of truth. The recognizer only holds a copy,
            // refreshed here.
            _Tap.Command = TapCommand;
            _Tap.CommandParameter = TapCommandParameter;
        }
    }
}
