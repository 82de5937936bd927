using System.Collections.ObjectModel;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public class MandatorySelectPageViewModel : BaseReportPageViewModel
{
    private readonly IMediaService _MediaService;

    public MandatorySelectPageViewModel(IInspectionService inspectionService, IMediaService mediaService)
        : base(inspectionService)
    {
        _MediaService = mediaService;
    }
    
    public override string PageName => "MandatorySelect";
    private ObservableCollection<ItemViewModel> _Items;
    public ObservableCollection<ItemViewModel> Items
    {
        get => _Items;
        set => SetProperty(ref _Items, value);
    }
    /// <summary>
    /// Items are built before base.Initialize runs.
    /// </summary>
    public override Task Initialize()
    {
        InitItems();
        return base.Initialize();
    }

    protected virtual ItemViewModel ConvertToItem(OptionItem option)
    {
        return new ItemViewModel { Option = option };
    }

    /// <summary>
    /// async void: the caller cannot await the status refresh, and Initialize returns before it
    /// ends.
    /// </summary>
    protected async void InitItems()
    {
        var itemsToAdd = InspectionService.ReportItems.Select(ConvertToItem);
        Items = new ObservableCollection<ItemViewModel>(itemsToAdd.OrderBy(x => x.Option.Order));

        await UpdateOptions();
    }

    public override void ViewAppearing()
    {
        base.ViewAppearing();
        MauiThreadDispatcher.DispatchAsync(async () =>
        {
            await UpdateOptions();
        });
    }

    private async Task UpdateOptions()
    {
        // Short wait before reading ReportItems again after the page appears.
        await Task.Delay(200);
        var newStatus = InspectionService.ReportItems.ToDictionary(s => s.Id);

        // Update menu items to latest available services
        foreach (var item in Items.Where(item => newStatus.ContainsKey(item.Option.Id)))
        {
            item.Option = newStatus[item.Option.Id];
        }
        
        // Determine if any other item is in-progress with a extra condition:
        // If the items is Complete, ignore it for in-progress check and focus on Not Completed
        var inProgress = Items.FirstOrDefault(a => a.Option.Status == AppResources.InProgressText);
        var completed = Items.FirstOrDefault(a => a.Option.Status == AppResources.CompleteText);
        var notCompleted = Items.FirstOrDefault(a => a.Option.Status != AppResources.CompleteText);
        // Flags appear when any item is in progress, or when the form holds complete and
        // unfinished items together.
        var showError = inProgress != null || (completed != null && notCompleted != null);
        // This will show error images for any other items that is not complete in current form or gallery
        foreach (var item in Items)
        {
            // For items linked to the gallery, base the error image on the media assets of the selected category.
            if (item.Option.GalleryLink)
            {
                var mediaAssets = _MediaService.MediaAssets
                    .Where(assets => _MediaService.SelectedCategory.Id.Equals(assets.ClaimAssetCategoryId));
                
                // Check if there are media assets with description to determine the visibility of the image.
                var showErrorImage = true; // Default visibility
                // A gallery category with no assets keeps the marker shown.
                if (mediaAssets.Any())
                {
                    // Show the error image only if any asset lacks a valid description.
                    showErrorImage = mediaAssets.Any(asset => !asset.HasValidDescription());
                }

                // Update the visibility of the error image
                item.IsErrorImageVisible = showErrorImage;
            }
            else
            {
                bool isCompleted = item.Option.Status == AppResources.CompleteText;
                item.IsErrorImageVisible = !isCompleted && showError;
            }
        }
    }
}
