/*
 * Builds a white list row that shows a small cached icon, a tail-truncated title, an optional
 * disclosure arrow and a one-unit grey separator. Setting Title copies the text straight into the
 * label. Setting a non-empty IconUrl starts a background fetch through the media service, and the
 * returned bytes become the icon's image source on the main thread. Derived types choose whether
 * the arrow appears through the constructor flag, and they can use the media service too.
 */
using System.Runtime.CompilerServices;
using FFImageLoading.Maui;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Helpers;
using Lightning.MAUI.Resources.Styles;
using Lightning.MAUI.UI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.UI.Views;

public abstract class BaseAreaView : Grid
{
    /// <summary>
    /// Bindable property for <see cref="IconUrl"/>.
    /// </summary>
    public static readonly BindableProperty IconUrlProperty =
        BindableProperty.Create(
            nameof(IconUrl),
            typeof(string),
            typeof(BaseAreaView),
            string.Empty,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="Title"/>.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(BaseAreaView),
            string.Empty,
            propertyChanged: null);

    private readonly CachedImage _AreaImage;
    private readonly Label _TitleLabel;

    protected readonly IMediaService MediaService;

    /// <summary>
    /// Passing false for hasEdit leaves column 3 empty, and because that column is Auto width it
    /// then takes no space.
    /// </summary>
    protected BaseAreaView(bool hasEdit = true)
    {
        // Resolved with GetService, so an unregistered service gives null; LoadIcon then fails
        // inside its try block and the icon stays blank.
        MediaService = App.ServiceProvider.GetService<IMediaService>();

        BackgroundColor = Colors.White;
        RowSpacing = 0;
        ColumnSpacing = 0;
        Padding = new Thickness(15, 0, 0, 0);
        RowDefinitions = new RowDefinitionCollection
        {
            new() { Height = GridLength.Star },
            new() { Height = 1 }
        };

        // Column 0 is 31 wide for a 15-wide, start-aligned icon, which leaves a gap before the
        // title. The star column takes whatever the two Auto columns leave after sizing to their
        // content.
        ColumnDefinitions = new ColumnDefinitionCollection
        {
            new() { Width = 31 },
            new() { Width = GridLength.Star },
            new() { Width = GridLength.Auto },
            new() { Width = GridLength.Auto }
        };

        _AreaImage = new CachedImage
        {
            WidthRequest = 15,
            HeightRequest = 15,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center
        };

        _TitleLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            TextColor = Colors.Black,
            FontSize = 17,
            LineBreakMode = LineBreakMode.TailTruncation
        };

        // The inner grid's fixed 32-unit column keeps truncated title text that far from whatever
        // follows it in the row.
        var leftStack = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new() { Width = GridLength.Star },
                new() { Width = 32 }
            }
        };

        leftStack.Add(_TitleLabel, 0, 0);

        this.Add(_AreaImage, 0, 0);
        this.Add(leftStack, 1, 0);
        // The separator sits in the content row rather than in the one-unit second row. End
        // alignment pins it to the bottom, and the span arguments stretch it across the columns.
        this.AddWithSpan(new BoxView { Color = BaseTheme.GraySeparator, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 0, 0, 1, 4);

        if (hasEdit)
        {
            var disclosureIndicator = new Image
            {
                WidthRequest = 8,
                HeightRequest = 13,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0),
                Source = ImageHelper.GetImagePath("disclosure_indicator")
            };

            this.Add(disclosureIndicator, 3, 0);
        }
    }

    public string IconUrl
    {
        get => (string)GetValue(IconUrlProperty);
        set => SetValue(IconUrlProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// A null result or any exception leaves the current icon unchanged, and nothing is reported.
    /// </summary>
    private async Task LoadIcon()
    {
        try
        {
            var bytes = await MediaService.RetrieveCachedBytes(IconUrl, true, 10);

            if (bytes != null)
            {
                var iconSource = bytes.ToImageSource();
                // LoadIcon runs on a thread-pool thread via Task.Run, so the Source assignment is
                // queued onto the UI thread.
                MainThread.BeginInvokeOnMainThread(() => { _AreaImage.Source = iconSource; });
            }
        }
        catch
        {
        }
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == IconUrlProperty.PropertyName)
        {
            // An empty or null URL starts no fetch and does not clear the previous icon. Each
            // change starts its own fetch, so when several overlap, the one that finishes last
            // sets the image.
            if (!string.IsNullOrEmpty(IconUrl))
            {
                _ = Task.Run(async () => await LoadIcon());
            }
        }
        else if (propertyName == TitleProperty.PropertyName)
        {
            _TitleLabel.Text = Title;
        }
    }
}
