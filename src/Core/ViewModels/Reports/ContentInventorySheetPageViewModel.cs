/*
 * Drives a form for entering one contents-inventory item at a time for the selected claim: name,
 * quantity, room, age, description, a condition chosen from a list, and up to three photos.
 * Initialize runs PrepareAsync, which loads the claim's items already saved as ReadyToSubmit and
 * restores any InProgress draft into the form. OnSubmitAsync validates the form and saves it as a
 * ReadyToSubmit record, and leaving the page writes the current form back as an InProgress draft.
 * Photos arrive through the photo-capture page's callback, and their bytes are loaded lazily and
 * cached in fields that reset and delete must clear. The count of saved items drives the serial
 * number, the button text and the 20-item limit overlay.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Extensions;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Lightning.MAUI.Core.ViewModels.Reports;

/// <summary>
/// Holds the form state of one item plus the list of saved items; that list's count is read by
/// prepare, submit and reset to number items and enforce the cap.
/// </summary>
public sealed class ContentInventorySheetPageViewModel : BaseClaimDetailsPageViewModel
{
    /// <summary>
    /// Cap on ReadyToSubmit items per claim; at 20 saved items prepare shows the overlay and the
    /// serial text "20/20" instead of opening a new item.
    /// </summary>
    public const int MAX_ITEMS_COUNT = 20;
    /// <summary>
    /// Checked in CanSubmitLocally: a 250-character description passes, 251 fails.
    /// </summary>
    public const int ITEM_DESCRIPTION_MAX_LENGTH = 250;

    /// <summary>
    /// Loaded into ImagePlaceholder by PrepareAsync and ResetInputFields.
    /// </summary>
    private const string PHOTO_PLACEHOLDER_IMAGE_NAME = "plus.png";

    private readonly IRepository<ContentInventorySheetItem> _cisItemRepository;
    private readonly IRepository<MediaAsset> _mediaRepository;

    private readonly IPhotoCaptureService _photoCaptureService;
    private readonly IMediaService _mediaService;
    private readonly ILocalStorageService _localStorageService;

    /// <summary>
    /// Items of the current claim saved as ReadyToSubmit; replaced in PrepareAsync and appended to
    /// only after a save succeeds, so its count matches what is stored.
    /// </summary>
    private IList<ContentInventorySheetItem> _contentInventoryItems = new List<ContentInventorySheetItem>();
    /// <summary>
    /// Set only when PrepareAsync finds a selected claim; while it is null
    /// MarkItemAsInProgressAsync writes nothing.
    /// </summary>
    private Services.Models.Claims.Claim? _claim;
    private int _selectedItemIndex;
    private bool _showAlertOverlay;
    private string _saveButtonText;
    /// <summary>
    /// True from PrepareAsync until the next ViewAppearing; while set, a disappearance stores no
    /// draft.
    /// </summary>
    private bool _preparing;

    #region Bindable Fields

    private ImageSource _imagePlaceholder;
    #region Front photo
    /// <summary>
    /// Null means no front photo yet; the two caches below hold its decoded bytes and are cleared
    /// together with it in reset and delete.
    /// </summary>
    private MediaAsset? _frontPhoto;
    private byte[]? _frontPhotoThumbnailData;
    private byte[]? _frontPhotoData;
    #endregion

    #region Back Photo
    /// <summary>
    /// Same scheme as the front photo, for the back photo slot.
    /// </summary>
    private MediaAsset? _backPhoto;
    private byte[]? _backPhotoThumbnailData;
    private byte[]? _backPhotoData;
    #endregion

    #region Manufacturer Number Photo
    /// <summary>
    /// Same scheme as the front photo, for the manufacturer-number photo slot.
    /// </summary>
    private MediaAsset? _manufacturerNumberPhoto;
    private byte[]? _manufacturerNumberThumbnailData;
    private byte[]? _manufacturerNumberData;
    #endregion

    /// <summary>
    /// Identity of the form's item; the InProgress draft and the ReadyToSubmit record built from
    /// the same form both carry it.
    /// </summary>
    private Guid _id;
    private string _itemName;
    /// <summary>
    /// Kept as text for the entry; submit requires it to parse to a positive int, while the draft
    /// stores 0 when it does not parse.
    /// </summary>
    private string _quantity;
    private string _locationByRoom;
    private string _ageInYears;
    private string _itemDescription;
    /// <summary>
    /// Display text "n/20", where n is the saved count plus one, e.g. 4 saved gives "5/20".
    /// </summary>
    private string _serialNumber;

    #endregion

    public ContentInventorySheetPageViewModel(
        IMediaService mediaService,
        IPhotoCaptureService photoCaptureService,
        IRepository<ContentInventorySheetItem> cisRepository,
        IRepository<MediaAsset> mediaAssetRepository,
        ILocalStorageService localStorageService)
    {
        _mediaService = mediaService;
        _photoCaptureService = photoCaptureService;
        _cisItemRepository = cisRepository;
        _mediaRepository = mediaAssetRepository;
        _localStorageService = localStorageService;

        // The photo commands cast their parameter straight to ContentInventoryPhotoType, so the
        // view must pass that enum value.
        LocalSubmitCommand = new CommandExt(async () => await OnSubmitAsync());
        TakePhotoCommand = new CommandExt(new Action<object>(async (photoType) => await OnTakePhotoAsync((ContentInventoryPhotoType)photoType)));
        LongPressedCommand = new CommandExt(new Action<object>(async (photoType) => await OnLongPressedAsync((ContentInventoryPhotoType)photoType)));
        ProceedCommand = new CommandExt(async () => await OnProceedAsync());
    }

    #region Commands

    public ICommandExt LocalSubmitCommand { get; }

    public ICommandExt EditedCommand { get; }

    public ICommandExt TakePhotoCommand { get; }

    public ICommandExt LongPressedCommand { get; }

    public ICommandExt ProceedCommand { get; }

    #endregion

    public override string PageName => AppResources.ContentsInventorySheetTitle;

    public int SelectedItemIndex
    {
        get => _selectedItemIndex;
        set => SetProperty(ref _selectedItemIndex, value);
    }

    /// <summary>
    /// Rebuilt on every access: maps each ItemConditions value to a label made by SplitCamelCase
    /// from its name. The helpers below turn SelectedItemIndex into a condition and back by
    /// matching these labels against ItemConditionOptions.
    /// </summary>
    private Dictionary<ItemConditions, string> _itemConditionsDictionary => Enum.GetValues(typeof(ItemConditions))
                                                                                .Cast<ItemConditions>()
                                                                                .ToDictionary(itemCondition => itemCondition, itemCondition => itemCondition.ToString().SplitCamelCase());
    /// <summary>
    /// The labels shown in the picker; SelectedItemIndex indexes this list.
    /// </summary>
    public List<string> ItemConditionOptions => _itemConditionsDictionary.Select(itemCondition => itemCondition.Value)
                                                                         .ToList();

    public override ObservableCollection<Core.Helpers.MenuItem> MenuOptions =>
        new()
        {
            _MenuItemFactory.ContentsInventoryLogMenuItem
        };

    public bool ShowAlertOverlay
    {
        get => _showAlertOverlay;
        set => SetProperty(ref _showAlertOverlay, value);
    }

    public string SaveButtonText
    {
        get => _saveButtonText;
        set => SetProperty(ref _saveButtonText, value);
    }

    public ImageSource ImagePlaceholder
    {
        get => _imagePlaceholder;
        set => SetProperty(ref _imagePlaceholder, value);
    }

    #region Photos

    #region Front photo
    /// <summary>
    /// Reads and decrypts the thumbnail on first access and caches it; a null result is not kept,
    /// so a later read retries once the asset is set. Raising PropertyChanged for this name makes
    /// the bound view read it and so triggers the load.
    /// </summary>
    public byte[]? FrontPhotoThumbnailData
    {
        get
        {
            _frontPhotoThumbnailData ??= LoadPhotoData(_frontPhoto?.ThumbnailFilename);

            return _frontPhotoThumbnailData;
        }
    }

    /// <summary>
    /// Full image bytes, read only when submit or the draft builds a record.
    /// </summary>
    public byte[]? FrontPhotoData
    {
        get
        {
            _frontPhotoData ??= LoadPhotoData(_frontPhoto?.FileName);

            return _frontPhotoData;
        }
    }
    #endregion

    #region Back photo
    /// <summary>
    /// Lazy, cached thumbnail of the back photo, as for the front.
    /// </summary>
    public byte[]? BackPhotoThumbnailData
    {
        get
        {
            _backPhotoThumbnailData ??= LoadPhotoData(_backPhoto?.ThumbnailFilename);

            return _backPhotoThumbnailData;
        }
    }

    public byte[]? BackPhotoData
    {
        get
        {
            _backPhotoData ??= LoadPhotoData(_backPhoto?.FileName);

            return _backPhotoData;
        }
    }
    #endregion

    #region Manufacturer number
    /// <summary>
    /// Lazy, cached thumbnail of the manufacturer-number photo, as for the front.
    /// </summary>
    public byte[]? ManufacturerNumberThumbnailData
    {
        get
        {
            _manufacturerNumberThumbnailData ??= LoadPhotoData(_manufacturerNumberPhoto?.ThumbnailFilename);

            return _manufacturerNumberThumbnailData;
        }
    }

    public byte[]? ManufacturerNumberData
    {
        get
        {
            _manufacturerNumberData ??= LoadPhotoData(_manufacturerNumberPhoto?.FileName);

            return _manufacturerNumberData;
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// Plain setter: unlike the other form fields it raises no change notification.
    /// </summary>
    public Guid Id
    {
        get => _id;
        set => _id = value;
    }

    public string ItemName
    {
        get => _itemName;
        set => SetProperty(ref _itemName, value);
    }

    public string Quantity
    {
        get => _quantity;
        set => SetProperty(ref _quantity, value);
    }

    public string LocationByRoom
    {
        get => _locationByRoom;
        set => SetProperty(ref _locationByRoom, value);
    }

    public string AgeInYears
    {
        get => _ageInYears;
        set => SetProperty(ref _ageInYears, value);
    }

    public string ItemDescription
    {
        get => _itemDescription;
        set => SetProperty(ref _itemDescription, value);
    }

    public string SerialNumber
    {
        get => _serialNumber;
        set => SetProperty(ref _serialNumber, value);
    }

    /// <summary>
    /// Order matters: loading is shown around PrepareAsync, and the button text is chosen from the
    /// count it loaded, e.g. 19 saved gives SaveAddAnother and 20 gives Save. On any exception the
    /// loading is hidden and the message shown, leaving SaveButtonText unset.
    /// </summary>
    public override async Task Initialize()
    {
        try
        {
            await base.Initialize();
            await DialogService.ShowLoadingAsync();

            await PrepareAsync();

            await DialogService.HideLoadingAsync();

            SaveButtonText = _contentInventoryItems.Count < MAX_ITEMS_COUNT
                ? AppResources.SaveAddAnother
                : AppResources.Save;
        }
        catch (Exception e)
        {
            await DialogService.HideLoadingAsync();
            await DialogService.AlertAsync(e.Message, AppResources.Error, AppResources.Ok);
        }
    }

    public override void ViewAppearing()
    {
        base.ViewAppearing();

        // Re-enables draft storage for the next ViewDisappearing.
        _preparing = false;
    }

    public override async void ViewDisappearing()
    {
        base.ViewDisappearing();

        // Stores the current form as an InProgress draft so PrepareAsync can restore it next time.
        await MarkItemAsInProgressAsync();
    }

    /// <summary>
    /// Checks run in order: completeness, then duplicate name, then quantity parsing; each failure
    /// returns with the form unchanged.
    /// </summary>
    protected override async Task OnSubmitAsync()
    {
        if (!CanSubmitLocally())
        {
            await DialogService.AlertAsync("Please enter values for all fields and include at least one photo.", AppResources.Error, AppResources.Ok);
            return;
        }

        // Compared without regard to case against saved items only, so "Sofa" is rejected when
        // "sofa" exists.
        if (_contentInventoryItems.Any(item => string.Equals(item.ItemName, ItemName, StringComparison.OrdinalIgnoreCase)))
        {
            await DialogService.AlertAsync(AppResources.DuplicateCISNameMessage, AppResources.Duplicate, AppResources.Ok);
            return;
        }

        // CanSubmitLocally already parsed this successfully, so this mainly yields the value.
        if (!int.TryParse(Quantity, out var quantity))
        {
            return;
        }

        // SerialNo is the saved count plus one as text, e.g. 3 saved gives "4". Reading the photo
        // data properties here loads any bytes not yet cached; an empty slot leaves all of its
        // fields null.
        var newItem = new ContentInventorySheetItem
        {
            Id = Id,
            ClaimId = _claim.Id.Value,
            ClaimNo = _claim.ClaimNo,
            SerialNo = $"{_contentInventoryItems.Count + 1}",
            Condition = GetItemConditionByIndex(SelectedItemIndex),
            ItemName = ItemName,
            Quantity = quantity,
            LocationByRoom = LocationByRoom,
            AgeInYears = AgeInYears,
            ItemDescription = ItemDescription,

            // front photo
            PhotoLabel1 = AppResources.CISItemFrontPhotoLabel,
            Photo1 = _frontPhoto?.FileName,
            Photo1Base64 = FrontPhotoData,
            Photo1FileName = GeneratePhotoFileName(_frontPhoto),
            Photo1FileExtension = GetPhotoExtension(_frontPhoto),
            Photo1ThumbBase64 = FrontPhotoThumbnailData,
            Photo1ThumbnailFilename = GeneratePhotoFileName(_frontPhoto, true),
            Photo1ThumbnailFileExtension = GetPhotoExtension(_frontPhoto),

            // back photo
            PhotoLabel2 = AppResources.CISItemBackPhotoLabel,
            Photo2 = _backPhoto?.FileName,
            Photo2Base64 = BackPhotoData,
            Photo2FileName = GeneratePhotoFileName(_backPhoto),
            Photo2FileExtension = GetPhotoExtension(_backPhoto),
            Photo2ThumbBase64 = BackPhotoThumbnailData,
            Photo2ThumbnailFilename = GeneratePhotoFileName(_backPhoto, true),
            Photo2ThumbnailFileExtension = GetPhotoExtension(_backPhoto),

            // manufacturer photo
            PhotoLabel3 = AppResources.CISItemManufacturerPhotoLabel,
            Photo3 = _manufacturerNumberPhoto?.FileName,
            Photo3Base64 = ManufacturerNumberData,
            Photo3FileName = GeneratePhotoFileName(_manufacturerNumberPhoto),
            Photo3FileExtension = GetPhotoExtension(_manufacturerNumberPhoto),
            Photo3ThumbBase64 = ManufacturerNumberThumbnailData,
            Photo3ThumbnailFilename = GeneratePhotoFileName(_manufacturerNumberPhoto, true),
            Photo3ThumbnailFileExtension = GetPhotoExtension(_manufacturerNumberPhoto),

            ItemStatus = ItemStatus.ReadyToSubmit
        };

        // Loading is hidden on both the failure and the success path.
        await DialogService.ShowLoadingAsync(AppResources.Submitting);
        try
        {
            await _cisItemRepository.SaveAsync(newItem);
        }
        catch (Exception ex)
        {
            await DialogService.HideLoadingAsync();
            await DialogService.AlertAsync(ex.Message, AppResources.Error, AppResources.Ok);
            return;
        }

        // Added only after SaveAsync succeeds, so the duplicate check and the counts used by
        // ResetInputFields include the new item.
        _contentInventoryItems.Add(newItem);
        ResetInputFields();

        await DialogService.HideLoadingAsync();
    }

    /// <summary>
    /// Builds a draft from whatever is in the form, with no serial number or photo file names, and
    /// writes it only when allowed.
    /// </summary>
    private async Task MarkItemAsInProgressAsync()
    {
        if (_preparing || _claim == null)
        {
            return;
        }

        // A blank or non-numeric quantity leaves 0, which PrepareAsync turns back into an empty
        // field.
        int.TryParse(Quantity, out var quantity);

        var itemInProgress = new ContentInventorySheetItem
        {
            Id = Id,
            ClaimId = _claim.Id.Value,
            ClaimNo = _claim.ClaimNo,
            Condition = GetItemConditionByIndex(SelectedItemIndex),
            ItemName = ItemName,
            Quantity = quantity,
            LocationByRoom = LocationByRoom,
            AgeInYears = AgeInYears,
            ItemDescription = ItemDescription,

            // front photo
            PhotoLabel1 = AppResources.CISItemFrontPhotoLabel,
            Photo1 = _frontPhoto?.FileName,
            Photo1Base64 = FrontPhotoData,
            Photo1ThumbBase64 = FrontPhotoThumbnailData,

            // back photo
            PhotoLabel2 = AppResources.CISItemBackPhotoLabel,
            Photo2 = _backPhoto?.FileName,
            Photo2Base64 = BackPhotoData,
            Photo2ThumbBase64 = BackPhotoThumbnailData,

            // manufacturer photo
            PhotoLabel3 = AppResources.CISItemManufacturerPhotoLabel,
            Photo3 = _manufacturerNumberPhoto?.FileName,
            Photo3Base64 = ManufacturerNumberData,
            Photo3ThumbBase64 = ManufacturerNumberThumbnailData,

            ItemStatus = ItemStatus.InProgress
        };

        // Only when IsInProgress returns true is the draft written.
        if (!itemInProgress.IsInProgress())
        {
            return;
        }

        // The draft is passed as a one-item list.
        await _cisItemRepository.InsertOrReplaceAllAsync(new List<ContentInventorySheetItem> { itemInProgress });
    }

    /// <summary>
    /// With no selected claim it returns at once and leaves every field at its default. Otherwise
    /// it loads saved items and then either stops at the limit, starts a fresh item, or restores
    /// the stored draft with its photos.
    /// </summary>
    private async Task PrepareAsync()
    {
        var claim = ClaimsService.SelectedClaim;
        if (claim == null)
        {
            return;
        }

        _claim = claim;
        _preparing = true;

        var contentInventoryItems = await _cisItemRepository.WhereAsync(item => item.ClaimId == _claim!.Id && item.ItemStatus == ItemStatus.ReadyToSubmit);
        _contentInventoryItems = contentInventoryItems;

        ImagePlaceholder = ImageSource.FromFile(PHOTO_PLACEHOLDER_IMAGE_NAME);

        // At the limit the form is not opened: the overlay shows and no draft is restored.
        if (_contentInventoryItems.Count >= MAX_ITEMS_COUNT)
        {
            ShowAlertOverlay = true;
            SerialNumber = $"{MAX_ITEMS_COUNT}/{MAX_ITEMS_COUNT}";
            return;
        }

        var inProgressCISItem = await _cisItemRepository.FirstOrDefaultAsync(item => item.ClaimId == _claim!.Id && item.ItemStatus == ItemStatus.InProgress);
        if (inProgressCISItem == null)
        {
            // Fresh item: new Id, condition set to the NotSelected label, serial from the saved
            // count.
            Id = Guid.NewGuid();
            SelectedItemIndex = GetItemConditionIndex(ItemConditions.NotSelected);
            SerialNumber = $"{_contentInventoryItems.Count + 1}/{MAX_ITEMS_COUNT}";

            return;
        }
        else
        {
            Id = inProgressCISItem.Id;
            SelectedItemIndex = GetItemConditionIndex(inProgressCISItem.Condition);
            ItemName = inProgressCISItem.ItemName;
            // A stored 0 is shown as an empty field, matching how the draft records a blank
            // quantity.
            Quantity = inProgressCISItem.Quantity == 0 ? string.Empty :  inProgressCISItem.Quantity.ToString();
            LocationByRoom = inProgressCISItem.LocationByRoom;
            AgeInYears = inProgressCISItem.AgeInYears;
            ItemDescription = inProgressCISItem.ItemDescription;
            SerialNumber = $"{_contentInventoryItems.Count + 1}/{MAX_ITEMS_COUNT}";
        }

        // Each slot is looked up by the file name the draft stored; if no asset matches, the slot
        // stays null.
        _frontPhoto = await _mediaRepository.FirstOrDefaultAsync(mediaAsset => mediaAsset.FileName == inProgressCISItem.Photo1);
        _backPhoto = await _mediaRepository.FirstOrDefaultAsync(mediaAsset => mediaAsset.FileName == inProgressCISItem.Photo2);
        _manufacturerNumberPhoto = await _mediaRepository.FirstOrDefaultAsync(mediaAsset => mediaAsset.FileName == inProgressCISItem.Photo3);

        // Assets were assigned to fields directly, so these notifications make the view read the
        // getters, which load the thumbnails.
        OnPropertyChanged(nameof(FrontPhotoThumbnailData));
        OnPropertyChanged(nameof(BackPhotoThumbnailData));
        OnPropertyChanged(nameof(ManufacturerNumberThumbnailData));
    }

    /// <summary>
    /// True only when the quantity parses and is above 0 ("0", "-2" and "abc" fail), all four texts
    /// are non-empty, a condition other than NotSelected is chosen, the description is at most 250
    /// characters and at least one photo slot is filled.
    /// </summary>
    private bool CanSubmitLocally()
    {
        if (!int.TryParse(Quantity, out var quantity))
        {
            return false;
        }

        return !string.IsNullOrEmpty(ItemName)
            && !string.IsNullOrEmpty(LocationByRoom)
            && !string.IsNullOrEmpty(AgeInYears)
            && !string.IsNullOrEmpty(ItemDescription)
            && quantity > 0
            && GetItemConditionByIndex(SelectedItemIndex) != ItemConditions.NotSelected
            && ItemDescription.Length <= ITEM_DESCRIPTION_MAX_LENGTH
            && (_frontPhoto != null || _backPhoto != null || _manufacturerNumberPhoto != null);
    }

    /// <summary>
    /// Index to label to enum: the label at the index is matched back to its key; no match gives
    /// the enum's default. The index must lie within ItemConditionOptions.
    /// </summary>
    private ItemConditions GetItemConditionByIndex(int index)
    {
        var model = ItemConditionOptions.ElementAt(index);

        return _itemConditionsDictionary.FirstOrDefault(item => item.Value == model).Key;
    }

    /// <summary>
    /// Reverse lookup by label; List.IndexOf returns -1 if the label is absent.
    /// </summary>
    private int GetItemConditionIndex(ItemConditions itemCondition)
    {
        return ItemConditionOptions.IndexOf(itemCondition.ToString().SplitCamelCase());
    }

    /// <summary>
    /// Clears the form for the next item after a successful save, including all photo caches so the
    /// lazy getters do not return old bytes.
    /// </summary>
    private void ResetInputFields()
    {
        // A new Id keeps the next item from reusing the saved one's identity.
        Id = Guid.NewGuid();
        SelectedItemIndex = GetItemConditionIndex(ItemConditions.NotSelected);
        ItemName = string.Empty;
        Quantity = string.Empty;
        LocationByRoom = string.Empty;
        AgeInYears = string.Empty;
        ItemDescription = string.Empty;
        ImagePlaceholder = ImageSource.FromFile(PHOTO_PLACEHOLDER_IMAGE_NAME);
        _frontPhoto = null;
        _frontPhotoThumbnailData = null;
        _frontPhotoData = null;
        _backPhoto = null;
        _backPhotoThumbnailData = null;
        _backPhotoData = null;
        _manufacturerNumberPhoto = null;
        _manufacturerNumberThumbnailData = null;
        _manufacturerNumberData = null;

        // With 19 saved the next item is the last allowed, so the button drops the "add another"
        // wording.
        if (_contentInventoryItems.Count >= MAX_ITEMS_COUNT - 1)
        {
            SaveButtonText = AppResources.Save;
        }

        // At 20 saved the overlay appears and the method returns before updating SerialNumber or
        // raising the notifications below.
        if (_contentInventoryItems.Count >= MAX_ITEMS_COUNT)
        {
            ShowAlertOverlay = true;
            return;
        }

        SerialNumber = $"{_contentInventoryItems.Count + 1}/{MAX_ITEMS_COUNT}";

        // Raised explicitly so the view refreshes even when a value is unchanged, and because the
        // photo fields were cleared without notification.
        OnPropertyChanged(nameof(SelectedItemIndex));
        OnPropertyChanged(nameof(FrontPhotoThumbnailData));
        OnPropertyChanged(nameof(BackPhotoThumbnailData));
        OnPropertyChanged(nameof(ManufacturerNumberThumbnailData));
        OnPropertyChanged(nameof(SerialNumber));
    }

    /// <summary>
    /// Does nothing when the slot already holds a photo; the user must delete it by long press
    /// first. Also stops with an alert when storage lacks room, and silently when the camera is
    /// unavailable or permission is not granted.
    /// </summary>
    private async Task OnTakePhotoAsync(ContentInventoryPhotoType photoType)
    {
        if (IsPhotoAlreadyCaptured(photoType))
        {
            return;
        }
        
        if (!_localStorageService.HasSpaceForNewPhoto(AppConstants.NEW_PHOTO_SIZE))
        {
            await DialogService.AlertAsync(AppResources.NotEnoughStorageSpace, AppResources.Error, AppResources.Ok);
            return;
        }

        AppInsightsService.TrackEvent("CIS_ITEMS", "MAP_CLAIM_DETAILS_CAMERA", "When a user launches the camera from Claim Details");
        try
        {
            if (_photoCaptureService.IsCameraAvailable() && await _photoCaptureService.IsPermissionsGranted())
            {
                // CaptureKey carries the slot's enum name, which OnPhotoCapturedAsync parses back
                // to choose the slot.
                var parameters = new PhotoCaptureParameters
                {
                    OnPhotoCapturedAsync = OnPhotoCapturedAsync,
                    CaptureKey = photoType.ToString(),
                    PhotoType = Lightning.MAUI.Core.Shared.Enums.PhotoType.ContentInventory,
                    ShouldReturnMediaAssetIfOffline = true,
                    CloseCameraOnPhotoCaptured = true
                };
                await DialogService.ShowLoadingAsync(AppResources.Submitting);

                // The media service is initialized for this claim before the capture page opens.
                await _mediaService.Initialize(_claim!.Id.Value, true);
                await NavigationService.GoToAsync("PhotoCapturePage", true, new() { { "Parameters", parameters } });

                await DialogService.HideLoadingAsync();
            }
        }
        catch (Exception exc)
        {
            // Failures are logged with the slot, item name and connection state, then shown to the
            // user.
            _Log.LogError(exc, $"{nameof(MapViewModel)}: Failed to take picture - ItemNameId: {photoType.ToString()}_{ItemName}, Online: {AppService.Connected}");
            await DialogService.HideLoadingAsync();
            await DialogService.AlertAsync(exc.Message, AppResources.Error, AppResources.Ok);
        }
    }

    /// <summary>
    /// Ignores results with no payload wrapper, an empty key or a key that does not parse as a
    /// photo type, and acts only on a Success status.
    /// </summary>
    private async Task OnPhotoCapturedAsync(PhotoCaptureResult photoCaptureResult)
    {
        if (photoCaptureResult.Result == null || string.IsNullOrEmpty(photoCaptureResult.CaptureKey) || !Enum.TryParse(photoCaptureResult.CaptureKey, out ContentInventoryPhotoType photoType))
        {
            return;
        }

        if (photoCaptureResult.Result.Status == ServiceResultStatus.Success)
        {
            // Awaited before the asset is stored and the change raised, so the thumbnail getter
            // runs only after this call completes.
            await _mediaService.GetThumbnailForMediaAsset(photoCaptureResult.Result.Payload);

            switch (photoType)
            {
                case ContentInventoryPhotoType.Front:
                    _frontPhoto = photoCaptureResult.Result.Payload;
                    OnPropertyChanged(nameof(FrontPhotoThumbnailData));
                    break;

                case ContentInventoryPhotoType.Back:
                    _backPhoto = photoCaptureResult.Result.Payload;
                    OnPropertyChanged(nameof(BackPhotoThumbnailData));
                    break;

                case ContentInventoryPhotoType.ManufacturerNumber:
                    _manufacturerNumberPhoto = photoCaptureResult.Result.Payload;
                    OnPropertyChanged(nameof(ManufacturerNumberThumbnailData));
                    break;
            }
        }
    }

    /// <summary>
    /// Null or empty names give null without calling the media service; otherwise the decrypted
    /// bytes are returned.
    /// </summary>
    private byte[]? LoadPhotoData(string? photoFileName)
    {
        return string.IsNullOrEmpty(photoFileName)
            ? null
            : _mediaService.GetDecryptedFileData(photoFileName);
    }

    /// <summary>
    /// Returns without a dialog when the pressed slot is empty; otherwise offers deletion with a
    /// label naming the slot. The default case keeps the front-photo label.
    /// </summary>
    private async Task OnLongPressedAsync(ContentInventoryPhotoType photoType)
    {
        var photoTypeLabel = AppResources.FrontPhoto;
        switch (photoType)
        {
            case ContentInventoryPhotoType.Front:
                if (_frontPhoto == null)
                {
                    return;
                }

                photoTypeLabel = AppResources.FrontPhoto;
                break;
            case ContentInventoryPhotoType.Back:
                if (_backPhoto == null)
                {
                    return;
                }

                photoTypeLabel = AppResources.BackPhoto;
                break;
            case ContentInventoryPhotoType.ManufacturerNumber:
                if (_manufacturerNumberPhoto == null)
                {
                    return;
                }

                photoTypeLabel = AppResources.ManufacturingNumber;
                break;
            default:
                break;
        }

        // Only the Delete choice has an action; Cancel does nothing.
        await DialogService.ConfirmAsync(
            string.Format(AppResources.WhatDoYouWantToDoWith, photoTypeLabel),
            AppResources.SelectAction,
            AppResources.Delete,
            async () => await DeletePhotoAsync(photoType).ConfigureAwait(false),
            AppResources.Cancel, null);
    }

    /// <summary>
    /// Removes the asset from the repository and the media service, then clears the slot and its
    /// caches and raises the change so the bound thumbnail reads null.
    /// </summary>
    private async Task DeletePhotoAsync(ContentInventoryPhotoType photoType)
    {
        switch (photoType)
        {
            case ContentInventoryPhotoType.Front:
                await _mediaRepository.DeleteAsync(_frontPhoto);
                await _mediaService.DeleteMediaAsset(_frontPhoto);
                _frontPhoto = null;
                _frontPhotoData = null;
                _frontPhotoThumbnailData = null;
                OnPropertyChanged(nameof(FrontPhotoThumbnailData));
                break;

            case ContentInventoryPhotoType.Back:
                await _mediaRepository.DeleteAsync(_backPhoto);
                await _mediaService.DeleteMediaAsset(_backPhoto);
                _backPhoto = null;
                _backPhotoData = null;
                _backPhotoThumbnailData = null;
                OnPropertyChanged(nameof(BackPhotoThumbnailData));
                break;

            case ContentInventoryPhotoType.ManufacturerNumber:
                await _mediaRepository.DeleteAsync(_manufacturerNumberPhoto);
                await _mediaService.DeleteMediaAsset(_manufacturerNumberPhoto);
                _manufacturerNumberPhoto = null;
                _manufacturerNumberData = null;
                _manufacturerNumberThumbnailData = null;
                OnPropertyChanged(nameof(ManufacturerNumberThumbnailData));
                break;
        }
    }

    /// <summary>
    /// Hides the limit overlay before navigating back.
    /// </summary>
    private async Task OnProceedAsync()
    {
        ShowAlertOverlay = false;
        await NavigationService.GoBackAsync();
    }

    /// <summary>
    /// Any value other than the three slots counts as not captured.
    /// </summary>
    private bool IsPhotoAlreadyCaptured(ContentInventoryPhotoType photoType)
    {
        switch (photoType)
        {
            case ContentInventoryPhotoType.Front:
                return _frontPhoto != null;

            case ContentInventoryPhotoType.Back:
                return _backPhoto != null;

            case ContentInventoryPhotoType.ManufacturerNumber:
                return _manufacturerNumberPhoto != null;
        }

        return false;
    }

    /// <summary>
    /// Builds "{category}_{file name}{-thumb}{extension}", e.g. category 7, file "abc" and a Type
    /// rendering as "jpg" give "7_abc.jpg", or "7_abc-thumb.jpg" for the thumbnail.
    /// </summary>
    private string? GeneratePhotoFileName(MediaAsset? mediaAsset, bool isThumbnail = false)
    {
        if (mediaAsset == null)
        {
            return null;
        }

        var postfix = isThumbnail ? "-thumb" : string.Empty;

        return $"{mediaAsset.ClaimAssetCategoryId.ToString()}_{mediaAsset.FileName}{postfix}{GetPhotoExtension(mediaAsset)}";
    }

    /// <summary>
    /// Returns "." plus the asset's Type, or null with no asset; thumbnails use the same extension.
    /// </summary>
    private string? GetPhotoExtension(MediaAsset? mediaAsset)
    {
        if (mediaAsset == null)
        {
            return null;
        }

        return $".{mediaAsset.Type}";
    }
}
