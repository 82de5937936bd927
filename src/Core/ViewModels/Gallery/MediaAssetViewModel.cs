/*
 * Wraps a media asset for data binding. Description reads and writes go straight to the asset, and
 * the character count and a latitude/longitude display string are derived from it, while the
 * loading status is kept on the wrapper itself.
 */
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.Services.Enums;

namespace Lightning.MAUI.Core.ViewModels.Gallery;

public sealed class MediaAssetViewModel : BaseViewModel
{
    public MediaAsset MediaAsset { get; set; }
    
    public string Description
    {
        get { return MediaAsset.Description; }
        set
        {
            MediaAsset.Description = value;
            OnPropertyChanged(nameof(Description));
            // DescriptionLength has no setter, so this is its only change notification.
            OnPropertyChanged(nameof(DescriptionLength));
        }
    }

    private MediaLoadingStatus _LoadingStatus;
    public MediaLoadingStatus LoadingStatus
    {
        get => _LoadingStatus;
        set { SetProperty(ref _LoadingStatus, value); }
    }

    public int DescriptionLength
    {
        get{ return MediaAsset.Description?.Length ?? 0; }
    }

    public string GeoTagString
    {
        get
        {
            // With one coordinate set, a missing one becomes empty: Latitude 12.5 with no
            // Longitude gives "12.5, ".
            if ((MediaAsset.Latitude.HasValue || MediaAsset.Longitude.HasValue))
            {
                return $"{MediaAsset.Latitude}, {MediaAsset.Longitude}";
            }
            return string.Empty;
        }
    }
}
