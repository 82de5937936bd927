/*
 * Provides a small image button that flips a bindable ShowInput flag on each tap and swaps its
 * icon to match. The tap handler only toggles ShowInput. The static ShowInputPropertyChanged
 * callback reacts to that change and picks one of two shared image sources, so setting ShowInput
 * from a binding updates the icon the same way a tap does.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Views.Login;

public class ShowHideInputToggleButton : ContentView
{
    public static readonly BindableProperty ShowInputProperty =
                                            BindableProperty.Create(nameof(ShowInput),
                                                                    typeof(bool),
                                                                    typeof(ShowHideInputToggleButton),
                                                                    propertyChanged: ShowInputPropertyChanged);

    /// <summary>
    /// Loaded once for the type and shared by every instance of the button.
    /// </summary>
    private static readonly ImageSource HideInputImage = ImageHelper.GetImageSource("hide_password");
    private static readonly ImageSource ShowInputImage = ImageHelper.GetImageSource("view_password");

    private uint clickTotal;
    public readonly ImageButton ImageToggleButton;

    public ShowHideInputToggleButton()
    {
        // Resolved before the try block so that the catch below can log through it.
        Logger = App.ServiceProvider.GetService<ILogger<ShowHideInputToggleButton>>();

        try
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                clickTotal++;
                // Setting the property raises ShowInputPropertyChanged, which updates the icon;
                // this handler never touches the image itself.
                ShowInput = !ShowInput;
            };

            // Starts with the hide icon to match ShowInput's default of false, because the change
            // callback does not run for a default value.
            ImageToggleButton = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                BackgroundColor = Colors.Pink,
                IsEnabled = true,
                Source = HideInputImage
            };

            this.ImageToggleButton.GestureRecognizers.Add(tapGestureRecognizer);
            Content = ImageToggleButton;
        }
        catch (Exception ex)
        {
            Logger.LogException(nameof(Exception), ex);
        }
    }

    private ILogger<ShowHideInputToggleButton> Logger { get; set; }

    public bool ShowInput
    {
        get => (bool)GetValue(ShowInputProperty);

        set => SetValue(ShowInputProperty, value);
    }

    private static void ShowInputPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback is static, so the instance comes from bindable. A newValue of true selects
        // the view_password image, and false selects the hide_password one.
        var toggleButton = (ShowHideInputToggleButton)bindable;
        var showInput = (bool)newValue;
        toggleButton.ImageToggleButton.Source = showInput ? ShowInputImage : HideInputImage;
    }
}
