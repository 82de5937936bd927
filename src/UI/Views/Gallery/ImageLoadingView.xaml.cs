/*
 * A Grid-based view exposes bindable properties for an image, a loading caption and a loader flag,
 * and copies each change to those three properties onto the matching named child element from its
 * XAML. OnPropertyChanged does this by property name, so a binding or setter updates the child
 * directly. LoadingStatus and LoadImageCommand are only stored as bindable values here.
 */
using Lightning.MAUI.Core.Services.Enums;
using Microsoft.Maui.Controls.Xaml;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Gallery;

public sealed partial class ImageLoadingView : Grid
{
    /// <summary>
    /// With no default given, ImageSource starts as null, so ImageView shows whatever its XAML sets
    /// until a value arrives.
    /// </summary>
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageLoadingView));

    public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(ImageLoadingView), string.Empty);

    public static readonly BindableProperty IsLoadingViewProperty = BindableProperty.Create(nameof(IsLoadingView), typeof(bool), typeof(ImageLoadingView), false);

    /// <summary>
    /// Two-way binding is the default here, so a status written on this view flows back to the
    /// bound source; it starts at NotLoaded.
    /// </summary>
    public static readonly BindableProperty LoadingStatusProperty = BindableProperty.Create(nameof(LoadingStatus), typeof(MediaLoadingStatus), typeof(ImageLoadingView), MediaLoadingStatus.NotLoaded, BindingMode.TwoWay);

    public static readonly BindableProperty LoadImageCommandProperty = BindableProperty.Create(nameof(LoadImageCommand), typeof(ICommand), typeof(ImageLoadingView));

    public ImageLoadingView()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        // The base call runs first, so the PropertyChanged event fires before the child elements
        // are updated.
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(LoadingText):
                // Named children are assigned by InitializeComponent, so a change raised before
                // then leaves the child untouched.
                if (LoadingLabel is not null)
                {
                    LoadingLabel.Text = LoadingText;
                }
                break;

            case nameof(ImageSource):
                if (ImageView is not null)
                {
                    ImageView.Source = ImageSource;
                }
                break;

            case nameof(IsLoadingView):
                if (ImageLoader is not null)
                {
                    // The loader is shown only while IsLoadingView is true, and it defaults to
                    // false.
                    ImageLoader.IsVisible = IsLoadingView;
                }
                break;
        }
    }

    public ImageSource? ImageSource
    {
        get => (ImageSource?)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set => SetValue(LoadingTextProperty, value);
    }

    public bool IsLoadingView
    {
        get => (bool)GetValue(IsLoadingViewProperty);
        set => SetValue(IsLoadingViewProperty, value);
    }

    public MediaLoadingStatus LoadingStatus
    {
        get => (MediaLoadingStatus)GetValue(LoadingStatusProperty);
        set => SetValue(LoadingStatusProperty, value);
    }

    public ICommand? LoadImageCommand
    {
        get => (ICommand?)GetValue(LoadImageCommandProperty);
        set => SetValue(LoadImageCommandProperty, value);
    }
}
