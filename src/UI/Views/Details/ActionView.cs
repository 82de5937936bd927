/*
 * Base for detail rows that react to a tap. It owns one tap recognizer and a 15x15 cached title
 * image, and copies the bindable TapCommand and TitleImage values onto them as those properties
 * change, so bindings applied after construction still arrive. Subclasses decide where the
 * recognizer and image go in the layout.
 */
using System.Windows.Input;
using FFImageLoading.Maui;
using Lightning.MAUI.Helpers;

namespace Lightning.MAUI.UI.Views.Details;

/// <summary>
/// Detail row that runs a command when tapped; carries an optional title image.
/// </summary>
public abstract class ActionView : BaseClaimDetailView
{
    public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(ActionView));
    public static readonly BindableProperty TitleImageProperty = BindableProperty.Create(nameof(TitleImage), typeof(string), typeof(ActionView), string.Empty);

    /// <summary>
    /// Not attached here; subclasses add it where the tap belongs.
    /// </summary>
    protected readonly TapGestureRecognizer Tap;

    protected readonly CachedImage TitleCachedImage;

    protected ActionView()
    {
        Tap = new TapGestureRecognizer();
        TitleCachedImage = new CachedImage { WidthRequest = 15, HeightRequest = 15, VerticalOptions = LayoutOptions.Center };
    }

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    public string TitleImage
    {
        get => (string)GetValue(TitleImageProperty);
        set => SetValue(TitleImageProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // TitleImage is passed through ImageHelper.GetImagePath rather than used as a raw source.
        // Other property names only reach the base handler.
        if (propertyName == TapCommandProperty.PropertyName)
            Tap.Command = TapCommand;
        else if (propertyName == TitleImageProperty.PropertyName)
            TitleCachedImage.Source = ImageHelper.GetImagePath(TitleImage);
    }
}
