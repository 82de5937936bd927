using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.UI.Components;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;

namespace Lightning.MAUI.UI.Pages.Gallery;

/// <summary>
/// One gallery image: the picture, its name, description, area and cover/diagram/excluded flags.
/// </summary>
[QueryProperty(nameof(Guid), "Guid")]
public partial class ImageDetailsPage : BaseClaimDetailsPage
{
    private readonly ImageDetailsPageViewModel _viewModel;
    private readonly IMediaService _mediaService;

    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ClaimGallery;

    public ImageDetailsPage()
    {
        InitializeComponent();
        _mediaService = ServiceProvider.GetService<IMediaService>();
        _viewModel = (ImageDetailsPageViewModel)BindingContext;
        _viewModel.SetNameFocusAction = focus =>
        {
            if (focus)
                NameEntry.Focus();
            else
                NameEntry.Unfocus();
        };
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>
    /// Set by Shell from the "Guid" query parameter: the media asset to show.
    /// </summary>
    public Guid Guid
    {
        set => _viewModel.Prepare(value);
    }

    /// <summary>
    /// A new file name means the large photo is stored locally; it is decrypted into the image.
    /// </summary>
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ImageDetailsPageViewModel.FileName) || string.IsNullOrEmpty(_viewModel.FileName))
            return;

        var data = _mediaService.GetDecryptedFileData(_viewModel.FileName);
        if (data is { Length: > 0 })
            Dispatcher.Dispatch(() => ImageLoadingView.ImageSource = ImageSource.FromStream(() => new MemoryStream(data)));
    }

    /// <summary>
    /// Only typing marks the image edited, not the text the bindings load.
    /// </summary>
    private void OnEdited(object sender, TextChangedEventArgs e)
    {
        if (((VisualElement)sender).IsFocused)
            _viewModel.EditedCommand.Execute(null);
    }
}
