/*
 * Backs a claim photo gallery page: it loads the selected claim's media assets from the media
 * service, builds area and fixed filters, and shows the subset that matches the selected filter.
 * Initialize loads the service, then all items into _allAssetsList, then the filters, and picking
 * a filter rebuilds _filteredAssetList and its displayed copy MediaAssetList. Thumbnails are
 * requested for displayed items that lack them, and per-item loading status comes back through the
 * MediaAssetUpdated event. Reordering is a two-step toggle: the first call enters reorder mode,
 * and the second writes new positions back through the service and leaves it.
 */
using Lightning.MAUI.UI.Pages.Gallery;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Validation;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;
using System.Collections.ObjectModel;
using static Lightning.MAUI.Core.Services.ClaimsService;

namespace Lightning.MAUI.Core.ViewModels.Gallery;

/// <summary>
/// Defines the behavior of the <see cref="ClaimGalleryPageViewModel"/>
/// </summary>
public sealed partial class ClaimGalleryPageViewModel : BaseClaimDetailsPageViewModel<Guid?>
{
    #region Constructors

    public ClaimGalleryPageViewModel(
        IClaimsService claimsService,
        IMediaService mediaService,
        IValidationService validationService): base()
    {
        _mediaService = mediaService;
    }

    /// <summary>
    /// Unsubscribes the same handlers as ViewDisappearing, so the media service's events do not
    /// keep invoking this instance if the view never disappeared.
    /// </summary>
    ~ClaimGalleryPageViewModel()
    {
        _mediaService.PhotoTaken -= OnPhotoTaken;
        _mediaService.MediaAssetUpdated -= OnMediaAssetUpdated;
    }

    #endregion

    #region Private members

    /// <summary>
    /// Result of the last filtering pass, kept apart from MediaAssetList so Reorder can restore the
    /// unedited order when reorder mode starts.
    /// </summary>
    private ObservableListCollection<ClaimGalleryMediaAssetModel> _filteredAssetList = [];
    /// <summary>
    /// Every asset model for the claim, unfiltered; each filter pass starts from this list.
    /// </summary>
    private List<ClaimGalleryMediaAssetModel> _allAssetsList = [];
    private ObservableListCollection<ClaimGalleryMediaAssetModel> _mediaAssetList = [];
    private readonly IMediaService _mediaService;
    private ClaimGalleryFilterModel? _currentFilter;
    /// <summary>
    /// Survives SelectedFilter being set to null, so InitFilters can restore the same filter when
    /// the page reloads.
    /// </summary>
    private ClaimGalleryFilterModel? _lastSelectedFilter;
    private Guid _areaId;
    /// <summary>
    /// Set by Initialize so the first ViewAppeared does not reload items a second time.
    /// </summary>
    private bool _isFirstOpen;
    private bool _isReordering = false;
    private AsyncRelayCommand<ClaimGalleryMediaAssetModel?>? _deleteCommand;
    private RelayCommand<ClaimGalleryMediaAssetModel?>? _openImageDetailsCommand;
    private AsyncRelayCommand? _reorderActionCommand;

    #endregion

    #region Properties
    /// <inheritdoc/>
    public override string PageName => AppResources.ClaimGalleryPageTitle;

    /// <summary>
    /// Gets a value indicating whether to show context menu.
    /// </summary>
    public bool HasContextMenu => !IsSubmittedOrAccepted && !IsReordering;
    /// <summary>
    /// Gets a value indicating whether to show hint label.
    /// </summary>
    public bool HasPhotos => MediaAssetList.Any();
    /// <summary>
    /// Reordering is offered only under an area filter, because only area lists are sorted by Order
    /// with no other grouping ahead of them.
    /// </summary>
    public bool CanReorder => !IsSubmittedOrAccepted && HasPhotos && SelectedFilter?.FilterType == ClaimGalleryFilterType.Area;

    /// <summary>
    /// Gets or sets a value indicating whether a position of image is changing.
    /// </summary>
    public bool IsReordering
    {
        get { return _isReordering; }
        set
        {
            if (SetProperty(ref _isReordering, value))
            {
                // Also raises HasContextMenu, since it depends on IsReordering and the menu must
                // hide while items are being moved.
                OnPropertyChangedUpdateSubmitStatus(nameof(HasContextMenu));
            }
        }
    }

	/// <summary>
	/// Gets a value indicating whether some actions are updatable.
	/// </summary>
	public bool IsEditable => !IsSubmittedOrAccepted;

	/// <summary>
	/// Gets or sets the list of media asset models.
	/// </summary>
	public ObservableListCollection<ClaimGalleryMediaAssetModel> MediaAssetList
    {
        get => _mediaAssetList;
        set
        {
            _mediaAssetList = value;
            // Raises change for MediaAssetList itself through the caller name; every list rebuild
            // goes through this setter.
            OnPropertyChangedUpdateSubmitStatus();
        }
    }

    /// <summary>
    /// Gets or set a selected filter.
    /// </summary>
    public ClaimGalleryFilterModel? SelectedFilter
    {
        get => _currentFilter;
        set
        {
            if (SetProperty(ref _currentFilter, value))
            {
                // A null selection is stored but does not refilter and does not overwrite
                // _lastSelectedFilter.
                if (value == null)
                {
                    return;
                }

                this._lastSelectedFilter = value;
                // Fire-and-forget: filtering and thumbnail loading continue after the setter
                // returns, with the loading dialog shown meanwhile.
                this.InitFilteredItemsAsync();
                this.OnPropertyChangedUpdateSubmitStatus(nameof(this.CanReorder));
            }
        }
    }

    public IList<ClaimGalleryFilterModel>? GalleryFilters { get; set; }
    /// <summary>
    /// Gets command for view image details.
    /// </summary>
    public RelayCommand<ClaimGalleryMediaAssetModel?> OpenImageDetailsCommand => _openImageDetailsCommand ??= new RelayCommand<ClaimGalleryMediaAssetModel?>(async (mediaAssetModel) => await OpenImageDetails(mediaAssetModel), (_) => !IsReordering);

    /// <summary>
    /// Gets source for command for delete image
    /// </summary>
    public AsyncRelayCommand<ClaimGalleryMediaAssetModel?> DeleteCommand => _deleteCommand ??= new(async (x) => await Delete(x));

    /// <summary>
    /// Gets source for command for reorder image
    /// </summary>
    public AsyncRelayCommand ReorderActionCommand => _reorderActionCommand ??= new AsyncRelayCommand(async () => await Reorder());

    #endregion

    #region Overrides
    /// <summary>
    /// Both menu properties build a new collection on every read.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions => new() { _MenuItemFactory.CaptureTneMenuItem, _MenuItemFactory.FieldReportMenuItem };
    public override ObservableCollection<MenuItem>  ClaimHeaderOptions => new() { _MenuItemFactory.CallInsuredMenuItem, _MenuItemFactory.CapturePhotoMenuItem };

    public override void Prepare(Guid? parameter)
    {
        // A null parameter becomes Guid.Empty, which InitFilters treats as "select the first
        // filter".
        this._areaId = parameter ?? Guid.Empty;
    }

    /// <inheritdoc/>
    public override async Task Initialize()
    {
        try
        {
            this._Log.LogDebug(GetType().Name, $"Preparing to initialize gallery - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

            await DialogService.ShowLoadingAsync();
            this._isFirstOpen = true;
            // The steps run in this order: the media service must be initialized for the claim
            // before InitItems reads its assets, and items must exist before InitFilters selects a
            // filter that filters them.
            await base.Initialize();
            await _mediaService.Initialize(ClaimsService.SelectedClaim.Id ?? Guid.Empty);
            await this.InitItemsAsync();
            await this.InitFiltersAsync();
            // Requests thumbnails for whatever is displayed at this point; selecting a filter in
            // InitFilters has already started its own thumbnail request.
            await this.GetMediaAssetsThumbnails();
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }
    }
    /// <inheritdoc/>
    public override void ViewAppearing()
    {
        base.ViewAppearing();

        // Subscribed on each appearance and removed in ViewDisappearing, so a page shown
        // repeatedly holds one subscription, not one per visit.
        _mediaService.PhotoTaken += OnPhotoTaken;
        _mediaService.MediaAssetUpdated += OnMediaAssetUpdated;
    }

    /// <inheritdoc/>
    public async override void ViewAppeared()
    {
        base.ViewAppeared();

        // On later appearances, for example returning from image details or the camera, the items
        // and filter are rebuilt to pick up changes made elsewhere.
        if (!this._isFirstOpen)
        {
            await DialogService.ShowLoadingAsync();
            await Task.Delay(500);
            await this.InitItemsAsync();
            await this.InitFiltersAsync();
            await DialogService.HideLoadingAsync();
        }
        this._isFirstOpen = false;
    }

    public override void ViewDisappearing()
    {
        _mediaService.PhotoTaken -= OnPhotoTaken;
        _mediaService.MediaAssetUpdated -= OnMediaAssetUpdated;
        base.ViewDisappearing();
    }

    /// <inheritdoc/>
    protected override void SubmitStateChanged()
    {
        this._Log.LogDebug(GetType().Name, $"Gallery submit state changed - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        base.SubmitStateChanged();

        // Raises the flags that depend on IsSubmittedOrAccepted so the view re-evaluates editing,
        // menus and reordering.
        OnPropertyChangedUpdateSubmitStatus(nameof(IsReordering));
        OnPropertyChangedUpdateSubmitStatus(nameof(HasPhotos));
        OnPropertyChangedUpdateSubmitStatus(nameof(CanReorder));
    }

    /// <inheritdoc/>
    protected async override void OnConnectivityChanged()
    {
        base.OnConnectivityChanged();

        // Going back online retries thumbnails that are still missing, for example ones that
        // failed while offline.
        if (Connected)
        {
            await GetMediaAssetsThumbnails();
        }
    }
    #endregion

    #region Private methods

    #region Initialization

    private async Task InitFiltersAsync()
    {
        await Task.Run(InitFilters);
    }

    private void InitFilters()
    {
        this._Log.LogDebug(GetType().Name, $"Initializing filters - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        // When returning to the page, the previous filter is restored and the filter list is kept.
        // If it is still the current object, SetProperty sees no change and does not refilter, so
        // the refiltering done in InitItems stands.
        if (this._lastSelectedFilter != null)
        {
            SelectedFilter = this._lastSelectedFilter;
            return;
        }

        // Maps category id to icon URL; the indexer on the next statement needs an entry for every
        // claim category id.
        var areaIcons = this._mediaService
            .AssetCategories.ToDictionary(
            x => x.Id,
            x => x.IconUrl);

        // Categories without an icon are dropped. Sorting on "not the default" puts false first,
        // so with Kitchen as default plus Attic and Bath, the order is Kitchen, Attic, Bath,
        // followed by Cover, Diagram and Excluded.
        var galleryFilters = this._mediaService
            .ClaimAssetCategoriesForCurrentClaim.Select(
                claimAssetCategory => new { ClaimAssetCategory = claimAssetCategory, AreaIcon = areaIcons[claimAssetCategory.AssetCategoryId] })
            .Where(claimAsset => claimAsset.AreaIcon != null).Select(
                claimAsset => new ClaimGalleryFilterModel(ClaimGalleryFilterType.Area, claimAsset.ClaimAssetCategory, claimAsset.AreaIcon))
            .OrderBy(x => x.ClaimAssetCategoryId != this._mediaService.DefaultClaimAssetCategoryId)
            .ThenBy(x => x.Title)
			.ToList();

        // add static filters
        galleryFilters.Add(new ClaimGalleryFilterModel(ClaimGalleryFilterType.Cover));
        galleryFilters.Add(new ClaimGalleryFilterModel(ClaimGalleryFilterType.Diagram));
        galleryFilters.Add(new ClaimGalleryFilterModel(ClaimGalleryFilterType.Excluded));

        // Assigned as a new list and raised by name, because the property itself raises no change
        // notification.
        GalleryFilters = new List<ClaimGalleryFilterModel>(galleryFilters);
        OnPropertyChangedUpdateSubmitStatus(nameof(GalleryFilters));

        //if _areaId, set selected filter else pass first value
        SelectedFilter = GalleryFilters.FirstOrDefault(filter => _areaId == Guid.Empty || filter.ClaimAssetCategoryId == this._areaId);

        this._Log.LogDebug(GetType().Name, $"Done initializing filters - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
    }
    
    /// <summary>
    /// Initializes the list of media assets.
    /// </summary>
    private async Task InitItemsAsync()
    {
        await Task.Run(InitItems);
    }

    private void InitItems()
    {
        this._Log.LogDebug(GetType().Name, $"Initializing items - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
        var newList = new List<ClaimGalleryMediaAssetModel>();

        // If either category collection is missing, the gallery starts empty rather than listing
        // assets that cannot be grouped.
        if (this._mediaService.ClaimAssetCategoriesForCurrentClaim != null && this._mediaService.AssetCategories != null)
        {
            newList = _mediaService.MediaAssets.Select(x => new ClaimGalleryMediaAssetModel { MediaAsset = x })
                .ToList();
        }

        this._allAssetsList = new List<ClaimGalleryMediaAssetModel>(newList);

        // Before any filter exists, for example during Initialize, the whole list is shown;
        // afterwards the current filter is applied again to the fresh data.
        if (SelectedFilter == null)
        {
            //init full list (without filter)
            MediaAssetList = new ObservableListCollection<ClaimGalleryMediaAssetModel>(newList);
        }
        else
        {
            this.InitFilteredItems();
        }

        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Done initializing items - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
    }

    /// <summary>
    /// Apply selected filter to the results set
    /// </summary>
    private async void InitFilteredItemsAsync(bool raiseEvents = true)
    {
        await DialogService.ShowLoadingAsync();
        await Task.Run(() => InitFilteredItems(raiseEvents));
        await GetMediaAssetsThumbnails();
        await DialogService.HideLoadingAsync();
    }

    private void InitFilteredItems(bool raiseEvents = true)
    {
        // Starts as a copy of all assets, which is what is shown if the category data is missing
        // or the area case finds no match.
        List<ClaimGalleryMediaAssetModel> newList = new List<ClaimGalleryMediaAssetModel>(this._allAssetsList);

        if (this._mediaService.ClaimAssetCategoriesForCurrentClaim != null && this._mediaService.AssetCategories != null)
        {
            switch (SelectedFilter.FilterType)
            {
                case ClaimGalleryFilterType.Area:
                    // The area list holds displayable assets of that area sorted by Order. A
                    // header row is followed by the area's excluded assets in stored order, and
                    // the header is added only when such assets exist.
                    var area = this._mediaService.ClaimAssetCategoriesForCurrentClaim.FirstOrDefault(c => c.Id == SelectedFilter.ClaimAssetCategoryId);
                    if (area != null && _mediaService.ClaimCategoryMediaAssetMap.ContainsKey(area.Id))
                    {
                        //pics of this area display first, sorted by Order
                        newList = this._allAssetsList.Where(x => x.MediaAsset.ClaimAssetCategoryId == area.Id && x.MediaAsset.IsOfDisplayableType()).OrderBy(x => x.Order).ToList();

                        //excluded pics afterwards, not sorted
                        var otherList = this._allAssetsList.Where(x => x.MediaAsset.ClaimAssetCategoryId == area.Id && x.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded)).ToList();

                        if (otherList.Any())
                        {
                            newList.Add(new ClaimGalleryMediaAssetModel() { ItemType = ClaimGalleryItemType.Header });
                            newList.AddRange(otherList);
                        }
                    }
                    break;
                case ClaimGalleryFilterType.Cover:
                    // Cover shows every cover-flagged asset, sorted by Order, with no header
                    // section.
                    newList = this._allAssetsList.Where(x => x.MediaAsset.PhotoType.HasFlag(PhotoType.Cover)).OrderBy(x => x.Order)
                        .ToList();
                    break;
                case ClaimGalleryFilterType.Diagram:
                    // Diagram mirrors the area case: displayable diagrams by Order, then a header
                    // and the excluded diagrams when there are any.
                    newList = this._allAssetsList.Where(x => x.MediaAsset.PhotoType.HasFlag(PhotoType.Diagram) && x.MediaAsset.IsOfDisplayableType()).OrderBy(x => x.Order)
                        .ToList();

                    var excludedDiagramAssets = this._allAssetsList.Where(x =>
                        x.MediaAsset.PhotoType.HasFlag(PhotoType.Diagram) &&
                        x.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded)).ToList();

                    if (excludedDiagramAssets.Any())
                    {
                        newList.Add(new ClaimGalleryMediaAssetModel() { ItemType = ClaimGalleryItemType.Header });
                        newList.AddRange(excludedDiagramAssets);
                    }
                    break;
                case ClaimGalleryFilterType.Excluded:
                    // Excluded shows all excluded assets in their stored order, regardless of
                    // area.
                    newList = this._allAssetsList.Where(x => x.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded)).ToList();
                    break;
            }
        }

        this._filteredAssetList = new(newList);
        // The displayed collection is a separate copy of _filteredAssetList, so moving items in
        // the view leaves the baseline untouched.
        MediaAssetList = new(this._filteredAssetList);

        // Callers that pass false rely on the MediaAssetList setter's own notification; true
        // additionally raises MediaAssetList by name and HasPhotos.
        if (raiseEvents)
        {
            OnPropertyChangedUpdateSubmitStatus(nameof(MediaAssetList));
            OnPropertyChangedUpdateSubmitStatus(nameof(HasPhotos));
        }
    }

    /// <summary>
    /// Get thumbnails for media assets that have none yet.
    /// </summary>
    private async Task GetMediaAssetsThumbnails()
    {
        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Preparing to get thumbnails - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
        // Only displayed items are considered, so switching filters requests thumbnails just for
        // the newly shown subset.
        var list = MediaAssetList.Where(model => model.MediaAssetThumbnailData == null).ToList();

        if (list.Any())
        {
            //trying to re-get the unfetched thumbnail images
            this._Log.LogDebug("ClaimGalleryPageViewModel", $"Try to re-download thumbnails for {list.Count} items - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
            // Items are marked as loading before the request; OnMediaAssetUpdated is where each
            // item's LoadingStatus is later set from event data.
            list.ForEach(model => model.LoadingStatus = MediaLoadingStatus.Loading);
            await _mediaService.GetThumbnails(list.Select(model => model.MediaAsset));
        }
        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Done getting thumbnails - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
    }

    #endregion

    /// <summary>
    /// Open image details pages
    /// </summary>
    private async Task OpenImageDetails(ClaimGalleryMediaAssetModel? assetModel)
    {
        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Go to image details - Claim: {ClaimsService?.SelectedClaim?.Id}, Image MediaAssetId: {assetModel?.MediaAsset?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        // The command can pass null, for example from an empty selection; navigation needs the
        // asset id.
        if (assetModel == null)
        {
            return;
        }

        await NavigationService.GoToAsync(nameof(ImageDetailsPage),
            parameters: new Dictionary<string, object> {{ "Guid", assetModel.MediaAsset.Id }});
    }

    /// <summary>
    /// Starts deletion processing
    /// </summary>
    private async Task Delete(ClaimGalleryMediaAssetModel? assetModel)
    {
        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Delete image - Claim: {ClaimsService?.SelectedClaim?.Id}, MediaAssetId: {assetModel?.MediaAsset?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        // Deletion runs only from the positive callback, and DeleteMediaAsset is started there
        // without being awaited, so this method can finish before the deletion does.
        await DialogService.ConfirmAsync(AppResources.PictureDeleteConfirmationMessage, null, AppResources.Yes, onPositive: () => { DeleteMediaAsset(assetModel).ConfigureAwait(false); }, AppResources.Cancel, null);
    }

    /// <summary>
    /// Deletes the media asset
    /// </summary>
    private async Task DeleteMediaAsset(ClaimGalleryMediaAssetModel? assetModel)
    {
        try
        {
            await DialogService.ShowLoadingAsync();
            await _mediaService.DeleteMediaAsset(assetModel.MediaAsset);
            // Removal from the master list is needed because refiltering rebuilds from
            // _allAssetsList, not from the service.
            this._allAssetsList.Remove(assetModel);

            // Refilters without the extra notifications; the MediaAssetList setter still updates
            // the view.
            await Task.Run(() => InitFilteredItems(false));
        }
        catch (Exception ex)
        {
            await DialogService.HideLoadingAsync();
            await DialogService.AlertAsync(ex.Message, null, AppResources.Ok);
            this._Log.LogException("ClaimGalleryPageViewModel", $"Failed to delete media asset - Claim: {ClaimsService?.SelectedClaim?.Id}, Asset: {assetModel?.MediaAsset?.Id}, Online: {AppService?.Connected}", ex);
            // Returning here skips the tracking event, so only successful deletions are recorded.
            return;
        }
        finally
        {
            await DialogService.HideLoadingAsync();
        }

        AppInsightsService.TrackEvent("PHOTOS", "PHOTO_GALLERY_DELETE", "When an individual photo is removed from the gallery");
    }

    /// <summary>
    /// Change the order to move the media item up or down.
    /// </summary>
    private async Task Reorder()
    {
        this._Log.LogDebug(GetType().Name, $"Preparing to reorder - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        // Leaving reorder mode: every row, headers included, gets its current index as Order, so
        // with rows A, B, C dragged into C, A, B the orders become C=0, A=1, B=2.
        if (IsReordering)
        {
            MediaAssetList.ForEach((x, i) => x.Order = i);
			//Uses the order values if any were updated.
			if (MediaAssetList.Any(m => m.IsOrderChanged))
            {
                await DialogService.ShowLoadingAsync();
                try
                {
                    // The changed set is gathered before UpdateAssetOrder runs on every non-header
                    // item, and only that set is sent to the service.
                    var modifiedMediaAssets = MediaAssetList.Where(x => x.IsOrderChanged).Select(x => x.MediaAsset)
                        .ToList();
                    MediaAssetList.Where(x => x.ItemType != ClaimGalleryItemType.Header).ToList().ForEach(x => x.UpdateAssetOrder());
                    await _mediaService.UpdateMediaAssetsAsync(modifiedMediaAssets);

                    // The list is rebuilt after saving, so the display reflects the order sorted
                    // by the new Order values.
                    InitFilteredItems(false);
                }
                finally
                {
                    await DialogService.HideLoadingAsync();
                }
            }
        }
        else
        {
			//Reset the order list for any reason.
			MediaAssetList = new ObservableListCollection<ClaimGalleryMediaAssetModel>(_filteredAssetList);
        }

        // The flag toggles after either branch, even when nothing changed and nothing was saved.
        IsReordering = !IsReordering;
        await OnPropertyChangedUpdateSubmitStatusAsync(nameof(HasPhotos));
    }

    private void OnPhotoTaken(object? sender, EventArgs e)
    {
        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Photo taken - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);

        // Runs on the event's thread, not through Task.Run; the master list is rebuilt because the
        // new photo is only in the service's MediaAssets.
        this.InitItems();

        if (SelectedFilter == null)
        {
            // With no filter yet, building filters also selects one, which in turn refilters the
            // new items.
            this.InitFilters();
        }
        else
        {
            this.InitFilteredItems();
        }

        this._Log.LogDebug("ClaimGalleryPageViewModel", $"Done photo taken - Claim: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
    }

    private void OnMediaAssetUpdated(object? sender, MediaAssetUpdateEventArgs? e)
    {
        if (e == null || MediaAssetList == null)
        {
            return;
        }

        // Header rows are skipped and matching is by asset id, so only the displayed media row for
        // that asset changes.
        var item = MediaAssetList.FirstOrDefault(x => x.ItemType == ClaimGalleryItemType.Media && x.MediaAsset.Id == e.Id);

        if (item != null)
        {
            item.LoadingStatus = e.LoadingStatus;

            // When the event asks for a reload, the row takes the service's current copy of the
            // asset, for example after its data was replaced.
            if (e.ReloadAsset)
            {
                var mediaAsset = this._mediaService.MediaAssets.FirstOrDefault(ma => ma.Id == item.MediaAsset.Id);
                if (mediaAsset != null)
                {
                    item.UpdateMediaAsset(mediaAsset);
                }
            }
            this._Log.LogDebug("ClaimGalleryPageViewModel", $"Media asset updated - Claim: {ClaimsService?.SelectedClaim?.Id}, Item: {e.Id}, Online: {AppService?.Connected}", AppSettingsService.LogLevel);
        }
    }
    #endregion
}
