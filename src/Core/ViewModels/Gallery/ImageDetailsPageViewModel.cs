/*
 * Backs a page that shows one photo's details. It loads the photo by id off the main thread and
 * keeps an editable copy next to the media service's original. The copy is saved through the media
 * service. Name and caption edits are compared against the original and saved by Done, either from
 * the Done command or automatically when the view disappears. Cover, diagram and excluded toggles
 * and area changes save straight away through InvertFlag or ChangeClaimAssetCategory, with
 * confirmation dialogs where two states conflict and a rollback when the save fails. The original
 * is updated only after a successful save, so it stays the reference for what counts as changed.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;
using MediaAssetGallery = Lightning.MAUI.Core.Services.Models.Media.MediaAsset;

namespace Lightning.MAUI.Core.ViewModels.Gallery
{
    /// <summary>
    /// The Guid that Prepare receives is the id of the media asset to show.
    /// </summary>
    public class ImageDetailsPageViewModel : BasePageViewModel<Guid, Guid>
    {
        public override string PageName => AppResources.ImageDetailsPageTitle;
        /// <summary>
        /// Wraps a separate MediaAssetGallery built from the original; the UI binds to and edits
        /// this instance, so the original keeps the last saved values.
        /// </summary>
        private MediaAssetViewModel _mediaAssetViewModel;
        private readonly IAppSettingsService AppSettingsService;
        private readonly IClaimsService _ClaimsService;
        private readonly IMediaService _MediaService;
        private Guid _MediaAssetId;
        private ClaimAssetCategoryViewModel _SelectedClaimAssetCategory;
        public IList<ClaimAssetCategoryViewModel> _claimAssetCategories;
        /// <summary>
        /// Instance returned by the media service for the id; it is the baseline for change
        /// detection, the source for reverts, and the object handed to DeleteMediaAsset.
        /// </summary>
        private MediaAssetGallery _OriginalMediaAsset;

        private bool _IsEdited;
        private string _FileName;
        private string _LoadingImageText;
        private bool _LoadingViewActive;
        private MediaLoadingStatus _LoadingStatus;
        private RelayCommand _EditedCommand;
        private AsyncRelayCommand _DoneCommand;
        private AsyncRelayCommand _DeleteCommand;
        private AsyncRelayCommand _DownloadImageCommand;
        private bool _IsImageNameValid = true;


        public MediaAssetViewModel MediaAssetViewModel
        {
            get => _mediaAssetViewModel;
            set
            {
                _mediaAssetViewModel = value;
                OnPropertyChanged(nameof(MediaAssetViewModel));
            }
        }
        public bool IsEdited
        {
            get => _IsEdited;
            set => SetProperty(ref _IsEdited, value);
        }
        /// <summary>
        /// Reads the flag from the editable copy, and gives false before loading finishes. The
        /// setter only starts SetIsCover on the main thread without awaiting it, so the flag
        /// changes after any dialog and a successful save, not when the setter returns.
        /// </summary>
        public bool IsCover
        {
            get => MediaAssetViewModel?.MediaAsset?.PhotoType.HasFlag(PhotoType.Cover) ?? false;
            set
            {
                if (MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Cover) != value)
                {
                        MainThread.InvokeOnMainThreadAsync(async () => await SetIsCover(value));
                }
            }
        }
        /// <summary>
        /// The setter flips Diagram through SetIsDiagram, which ignores the value; the inequality
        /// check is what keeps a repeated value from flipping it back.
        /// </summary>
        public bool IsDiagram
        {
            get => MediaAssetViewModel?.MediaAsset?.PhotoType.HasFlag(PhotoType.Diagram) ?? false;
            set
            {
                if (MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Diagram) != value)
                {
                    MainThread.InvokeOnMainThreadAsync(SetIsDiagram);
                }
            }
        }

        /// <summary>
        /// As with IsCover, the setter hands off to SetIsExcluded, which may ask for confirmation
        /// before anything changes.
        /// </summary>
        public bool IsExcluded
        {
            get => MediaAssetViewModel?.MediaAsset?.PhotoType.HasFlag(PhotoType.Excluded) ?? false;
            set
            {
                if (MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded) != value)
                {
                    MainThread.InvokeOnMainThreadAsync(async () => await SetIsExcluded(value));
                }
            }
        }

        public string FileName
        {
            get => _FileName;
            set => SetProperty(ref _FileName, value);
        }

        public string LoadingImageText
        {
            get => _LoadingImageText;
            set => SetProperty(ref _LoadingImageText, value);
        }

        public bool IsImageNameValid
        {
            get => _IsImageNameValid;
            set => SetProperty(ref _IsImageNameValid, value);
        }
        public bool LoadingViewActive
        {
            get => _LoadingViewActive;
            set => SetProperty(ref _LoadingViewActive, value);
        }
        public MediaLoadingStatus LoadingStatus
        {
            get => _LoadingStatus;
            set => SetProperty(ref _LoadingStatus, value);
        }
        /// <summary>
        /// False while the selected claim is FieldReportComplete or Accepted; ViewAppearing raises
        /// it again because the claim status is read live from the service.
        /// </summary>
        public bool IsClaimEditable => (_ClaimsService.SelectedClaimStatus != ClaimStatusId.FieldReportComplete) && (_ClaimsService.SelectedClaimStatus != ClaimStatusId.Accepted);
        public IList<ClaimAssetCategoryViewModel> ClaimAssetCategories
        {
            get => _claimAssetCategories;
            set
            {
                _claimAssetCategories = value;
                OnPropertyChanged(nameof(ClaimAssetCategories));
            }
        }
        /// <summary>
        /// Areas are compared by category id, not by reference. The setter does not store the value
        /// itself: SetClaimAssetCategory does, possibly after a confirmation, so the getter can
        /// return the old area for a while.
        /// </summary>
        public ClaimAssetCategoryViewModel SelectedClaimAssetCategory
        {
            get => _SelectedClaimAssetCategory;
            set
            {
                // The guard skips a reselection of the same area. A null value means no area.
                if (_SelectedClaimAssetCategory?.ClaimAssetCategory.Id != value?.ClaimAssetCategory.Id)
                {
                    // Runs without awaiting; the continuation fires only when the task faults, and
                    // then only logs.
                    SetClaimAssetCategory(value).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            ImageDetailsLogException($"{nameof(SetClaimAssetCategory)} failed.", t.Exception);
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        /// <summary>
        /// Text shown when no area is selected.
        /// </summary>
        public string SelectedClaimAssetCategoryName => SelectedClaimAssetCategory?.ToString() ?? "Assign Area";
        public Action<bool> SetNameFocusAction { private get; set; }
        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public RelayCommand EditedCommand { get => _EditedCommand ?? (_EditedCommand = new RelayCommand(MarkEdited)); }
        public AsyncRelayCommand DeleteCommand { get => _DeleteCommand ?? (_DeleteCommand = new AsyncRelayCommand(DeleteAlert)); }
        public AsyncRelayCommand DoneCommand { get => _DoneCommand ?? (_DoneCommand = new AsyncRelayCommand(async () => await Done())); }
        public AsyncRelayCommand DownloadImageCommand { get => _DownloadImageCommand ?? (_DownloadImageCommand = new AsyncRelayCommand(DownloadImage)); }


        public ImageDetailsPageViewModel(IMediaService mediaService, IClaimsService claimsService, IAppSettingsService appSettingsService)
        {
            _MediaService = mediaService;
            _ClaimsService = claimsService;
            AppSettingsService = appSettingsService;
        }

        /// <summary>
        /// Returns before loading ends, so bindings can read properties while MediaAssetViewModel
        /// is still null; the getters above guard for that with null-conditionals.
        /// </summary>
        public override void Prepare(Guid parameter)
        {
            // loading page images takes time - shouldn't  block main thread
            Task.Run(() => LoadImage(parameter));
        }
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            OnPropertyChanged(nameof(IsClaimEditable));
            // A new visit starts with no pending edit marker.
            IsEdited = false;
        }
        public override void ViewDisappearing()
        {
            // Auto-saves with manualSubmit false: no loading indicator, and an invalid name is
            // reverted instead of stopping the save. The dispatch is not awaited, so
            // base.ViewDisappearing can run before the save ends.
            MauiThreadDispatcher.DispatchAsync(async () => await Done(false));
            base.ViewDisappearing();
        }


        #region Private Methods

        private void MarkEdited()
        {
            IsEdited = true;
        }

        /// <summary>
        /// Does nothing for a claim that is not editable. A cover photo gets its own warning text,
        /// and the Yes action starts the delete.
        /// </summary>
        private async Task DeleteAlert()
        {
            if (!IsClaimEditable) return;

            await DialogService.ConfirmAsync(MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Cover) ?
                AppResources.CoverPictureDeleteConfirmationMessage :
                AppResources.PictureDeleteConfirmationMessage, null, AppResources.Yes, () => DeleteMediaAsset().ConfigureAwait(false), AppResources.No, null);
        }

        private async Task DeleteMediaAsset()
        {
            ImageDetailsLogDebug($"Media asset removing.", nameof(DeleteMediaAsset));

            try
            {
                await _MediaService.DeleteMediaAsset(_OriginalMediaAsset, false);
                ImageDetailsLogDebug($"Media asset is removed: Id: {_OriginalMediaAsset?.Id}, Name: {_OriginalMediaAsset?.Name}.", nameof(DeleteMediaAsset));
                // Navigates back only after the service delete succeeds, passing the deleted id
                // under the key OriginalMediaAssetId.
                await NavigationService.GoBackAsync(null, new Dictionary<string, object> { { "OriginalMediaAssetId", _OriginalMediaAsset.Id } });
            }
            catch (Exception e)
            {
                // On failure the user sees the exception message, stays on the page, and no
                // analytics event is sent.
                ImageDetailsLogException("Media asset removing is failed.", e);
                await DialogService.AlertAsync(e.Message, null, AppResources.Ok);
                return;
            }

            AppInsightsService.TrackEvent(
                "PHOTOS",
                "PHOTO_GALLERY_DELETE",
                "When an individual photo is removed from the gallery");
        }

        /// <summary>
        /// Steps: validate the name, stop if neither name nor caption changed, save, then copy the
        /// new values into the original and track events. Example: with an empty name and a manual
        /// submit, ImageNameEmpty is shown, the alert's action restores the original name, and the
        /// method returns. With manualSubmit false the name is reset at once and the save goes on
        /// if the caption differs.
        /// </summary>
        private async Task Done(bool manualSubmit = true)
        {
            if (!MediaAssetViewModel.MediaAsset.HasValidName())
            {
                string alertMessage = string.IsNullOrEmpty(MediaAssetViewModel.MediaAsset.Name)
                    ? AppResources.ImageNameEmpty
                    : string.Format(AppResources.ImageNameNoValidSymbols, MediaAssetExtention.InvalidNameSymbols);
                await DialogService.AlertAsync(alertMessage, AppResources.Error, AppResources.Ok, () =>
                {
                    MediaAssetViewModel.MediaAsset.Name = _OriginalMediaAsset.Name;
                });
                if (manualSubmit)
                {
                    // to show an error message to user since auto submit is false
                    return;
                }
                // Reset before the comparisons below, so a bad name is never sent to the service.
                MediaAssetViewModel.MediaAsset.Name = _OriginalMediaAsset.Name;
            }

            // Cleared even when nothing changed or the save fails later.
            IsEdited = false;
            if (!IsMediaAssetMetadataChanged())
            {
                return;
            }

            // Taken before the save because ApplyChangesToOriginalMediaAsset makes both sides
            // equal afterwards.
            bool isNameChanged = MediaAssetViewModel.MediaAsset.Name != _OriginalMediaAsset.Name;
            bool isDescriptionChanged = MediaAssetViewModel.MediaAsset.Description != _OriginalMediaAsset.Description;

            try
            {
                if (manualSubmit)
                {
                    await DialogService.ShowLoadingAsync();
                }
                // The original takes the new name and caption only after a successful save, so a
                // failed edit is still seen as changed and is retried later.
                if (await SaveMediaAsset() == false)
                {
                    // The finally block still hides the loading indicator on this early return,
                    // and no analytics event is sent.
                    return;
                }
                ApplyChangesToOriginalMediaAsset();

                if (isNameChanged)
                {
                    AppInsightsService.TrackEvent(
                        category: "PHOTOS",
                        action: "PHOTO_GALLERY_UPDATE_NAME",
                        Label: "Send when a photo name is edited");
                }
            }
            finally
            {
                if (manualSubmit)
                {
                    await DialogService.HideLoadingAsync();
                }
            }

            // Reached only after a successful save, since both failure paths return or throw
            // before this point.
            if (isDescriptionChanged)
            {
                AppInsightsService.TrackEvent(
                    category: "PHOTOS",
                    action: "PHOTO_GALLERY_UPDATE_CAPTION",
                    Label: "Send when a photo caption is edited");
            }
        }

        /// <summary>
        /// Runs on the thread pool from Prepare. It builds the editable copy, picks the displayed
        /// file name, fills the area list and its selection, then starts the large-image download.
        /// </summary>
        private async Task LoadImage(Guid parameter)
        {
            _MediaAssetId = parameter;
            try
            {
                _OriginalMediaAsset = _MediaService.GetMediaAssetById(_MediaAssetId);
                MediaAssetViewModel = new MediaAssetViewModel { MediaAsset = new MediaAssetGallery(_OriginalMediaAsset) };

                // With no FileName, the thumbnail file is shown until DownloadImage succeeds.
                if (string.IsNullOrEmpty(MediaAssetViewModel.MediaAsset.FileName))
                {
                    FileName = MediaAssetViewModel.MediaAsset.ThumbnailFilename;
                }
                else
                {
                    FileName = MediaAssetViewModel.MediaAsset.FileName;
                }

                // Init claim asset categories:
                ClaimAssetCategories = _MediaService.ClaimAssetCategoriesForCurrentClaim.Select(cac =>
                {
                    // One wrapper per area that the media service lists for the current claim.
                    return new ClaimAssetCategoryViewModel { ClaimAssetCategory = cac };
                }).ToList();

                // This is null if the asset's area is not in the current claim's list, and in that
                // case no area is selected.
                SelectedClaimAssetCategory = ClaimAssetCategories.FirstOrDefault((scc) => scc.ClaimAssetCategory.Id == MediaAssetViewModel.MediaAsset.ClaimAssetCategoryId);
                // The selection above has already gone through the SelectedClaimAssetCategory
                // setter. The field starts null, so any match passes the guard,
                // SetClaimAssetCategory skips the confirmation, and ChangeClaimAssetCategory
                // stores it. Because the id equals the original's, nothing is saved.
                LoadingStatus = MediaAssetViewModel.LoadingStatus;

                // DownloadImage catches its own exceptions, so this catch mostly covers the lookup
                // and the setup above.
                await DownloadImage();
            }
            catch (Exception ex)
            {
                ImageDetailsLogException("Initialize failed.", ex);
                // The alert is marshalled to the main thread because this method runs from
                // Task.Run.
                await MainThread.InvokeOnMainThreadAsync(async () => await DialogService.AlertAsync(ex.Message, AppResources.Error, AppResources.Ok));
            }
        }

        /// <summary>
        /// Called at load and by DownloadImageCommand for a retry. It returns at once if the image
        /// is already Loaded. Otherwise it asks the service to fetch the large photo by area id,
        /// file name and type. True marks it Loaded and hides the overlay. False marks it Error and
        /// keeps the overlay up with the error text. An exception hides the overlay, then logs and
        /// records the exception.
        /// </summary>
        private async Task DownloadImage()
        {
            try
            {
                ImageDetailsLogDebug($"Image loading.", nameof(DownloadImage));

                // Copied from the asset view model at the start; the later status changes below
                // are made on MediaAssetViewModel.
                LoadingStatus = MediaAssetViewModel.LoadingStatus;

                if (MediaAssetViewModel.LoadingStatus == MediaLoadingStatus.Loaded)
                {
                    return;
                }

                LoadingViewActive = true;
                var fileName = MediaAssetViewModel.MediaAsset.FileName;

                Guid claimAssetCategoryId = MediaAssetViewModel.MediaAsset.ClaimAssetCategoryId;
                string type = MediaAssetViewModel.MediaAsset.Type;
                LoadingImageText = AppResources.LoadingImageText;

                if (await _MediaService.SaveLargePhoto(claimAssetCategoryId, fileName, type))
                {
                    ImageDetailsLogDebug($"Image is loaded. File name: {fileName}", nameof(DownloadImage));

                    // Replaces any thumbnail fallback with the downloaded file's name.
                    FileName = fileName;
                    // Raised again so the view is notified even if SetProperty saw an unchanged
                    // name.
                    OnPropertyChanged(nameof(FileName));

                    MediaAssetViewModel.LoadingStatus = MediaLoadingStatus.Loaded;
                    LoadingViewActive = false;
                }
                else
                {
                    ImageDetailsLogDebug($"Image loading error.", nameof(DownloadImage));
                    MediaAssetViewModel.LoadingStatus = MediaLoadingStatus.Error;
                    LoadingImageText = AppResources.LoadingImageTextError;
                }
            }
            catch (Exception ex)
            {
                LoadingViewActive = false;
                ImageDetailsLogException($"Failed to Download image - Claim: {_ClaimsService?.SelectedClaim?.Id}, MediaAssetId: {_MediaAssetId}, Online: {AppService?.Connected}", ex);
                AppInsightsService.RecordException(ex, $"exception: {ex.Message}");
            }
        }

        /// <summary>
        /// A null argument means this screen's asset. Another asset is passed when the cover is
        /// cleared on a previous cover photo. On failure it logs, reverts an area change on the
        /// screen's asset, alerts, and returns false. Callers rely on that alert and do not show
        /// their own.
        /// </summary>
        private async Task<bool> SaveMediaAsset(MediaAssetGallery mediaAsset = null)
        {
            bool isCurrentAsset = mediaAsset == null;
            if (mediaAsset == null)
            {
                mediaAsset = MediaAssetViewModel.MediaAsset;
            }
            try
            {
                await _MediaService.UpdateMediaAssetAsync(mediaAsset);
            }
            catch (Exception e)
            {
                ImageDetailsLogException($"Failed to save media asset - Claim: {_ClaimsService?.SelectedClaim?.Id}, MediaAssetId: {_MediaAssetId}, Online: {AppService?.Connected}", e);
                // if save to service is failed - revert the changes:
                if (isCurrentAsset && (mediaAsset.ClaimAssetCategoryId != _OriginalMediaAsset.ClaimAssetCategoryId))
                {
                    mediaAsset.ClaimAssetCategoryId = _OriginalMediaAsset.ClaimAssetCategoryId;
                    // Goes through the setter. As the id now matches the original,
                    // ChangeClaimAssetCategory stores the area but issues no further save.
                    SelectedClaimAssetCategory = ClaimAssetCategories.FirstOrDefault((scc) => scc.ClaimAssetCategory.Id == mediaAsset.ClaimAssetCategoryId);
                }
                await DialogService.AlertAsync(e.Message, null, AppResources.Ok);
                return false;
            }
            if (isCurrentAsset)
            {
                // Only category and photo type are copied back here. Name and description are
                // copied by ApplyChangesToOriginalMediaAsset after a successful save, so Done does
                // not report them as changed again.
                _OriginalMediaAsset.ClaimAssetCategoryId = mediaAsset.ClaimAssetCategoryId;
                _OriginalMediaAsset.PhotoType = mediaAsset.PhotoType;
            }
            return true;
        }

        /// <summary>
        /// Only name and caption count here; area and photo-type changes are saved as soon as they
        /// happen, through their own paths.
        /// </summary>
        private bool IsMediaAssetMetadataChanged()
        {
            var mediaAsset = MediaAssetViewModel.MediaAsset;

            if (mediaAsset.Name != _OriginalMediaAsset.Name)
            {
                return true;
            }
            if (mediaAsset.Description != _OriginalMediaAsset.Description)
            {
                return true;
            }

            return false;
        }

        private void ApplyChangesToOriginalMediaAsset()
        {
            _OriginalMediaAsset.Name = MediaAssetViewModel.MediaAsset.Name;
            _OriginalMediaAsset.Description = MediaAssetViewModel.MediaAsset.Description;
        }

        /// <summary>
        /// When checking a photo that is excluded, it first asks to include it, then runs again.
        /// When another cover exists, it asks to clear that one and then sets this one. No raises
        /// IsCover again so the switch returns to the stored state. Unchecking goes straight to
        /// InvertCover(false).
        /// </summary>
        private async Task SetIsCover(bool isChecked)
        {
            if (isChecked)
            {
                if (MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded))
                {
                    await DialogService.ConfirmAsync(
                        AppResources.ExcludedCoverConfirmation, null, AppResources.Yes,
                        () => LegacyThreadDispatcher.RunTaskSynchronously(InvertFlag(PhotoType.Excluded).ContinueWith(async (_) => await SetIsCover(true))),
                        AppResources.No,
                        () => OnPropertyChanged(nameof(IsCover)));
                    return;
                }
                if (_MediaService.CoverMediaAsset is not null)
                {
                    await DialogService.ConfirmAsync(
                        AppResources.CoverAlreadySelected, null, AppResources.Yes,
                        () => LegacyThreadDispatcher.RunTaskSynchronously(InvertCover(false, _MediaService.CoverMediaAsset).ContinueWith((_) => InvertCover(true, null))),
                        AppResources.No,
                        () => OnPropertyChanged(nameof(IsCover)));
                    return;
                }
            }
            await InvertCover(isChecked);
        }

        /// <summary>
        /// updateService picks what CoverMediaAsset becomes once the save succeeds; a null
        /// mediaAsset targets this screen's asset.
        /// </summary>
        private async Task InvertCover(bool updateService, MediaAssetGallery? mediaAsset = null)
        {
            // The action runs after a successful save. It sets this screen's photo as the cover,
            // or clears the reference.
            await InvertFlag(PhotoType.Cover, mediaAsset, () => _MediaService.CoverMediaAsset = updateService ? MediaAssetViewModel.MediaAsset : null);
        }

        /// <summary>
        /// Diagram has no conflicts, so it flips with no confirmation.
        /// </summary>
        private Task SetIsDiagram()
        {
            return InvertFlag(PhotoType.Diagram);
        }

        /// <summary>
        /// Excluding a cover needs confirmation; Yes clears the cover first and then toggles
        /// Excluded. Every other case toggles at once.
        /// </summary>
        private async Task SetIsExcluded(bool isChecked)
        {
            if (isChecked && MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Cover))
            {
                await DialogService.ConfirmAsync(
                AppResources.CoverExcludedConfirmation, null, AppResources.Yes,
                        () => MauiThreadDispatcher.DispatchAsync(() => InvertCover(false)
                            .ContinueWith(async (_) => await InvertFlag(PhotoType.Excluded))),
                    AppResources.No,
                    () => OnPropertyChanged(nameof(IsExcluded)));
                return;
            }
            await InvertFlag(PhotoType.Excluded);
        }
        /// <param name="flag"> PhotoType value </param>
        private async Task InvertFlag(PhotoType flag, MediaAssetGallery? mediaAsset = null, Action completeAction = null)
        {
            // XOR-toggles one PhotoType bit on the target, saves, and undoes the bit and Order if
            // the save fails. For Excluded on this screen's asset, Order is set before the flip.
            // Example: a photo that is not excluded gets Order 0, then becomes excluded. An
            // excluded photo gets the next counter of the selected area, which must be non-null
            // here. The completion action runs only after a successful save.
            try
            {
                await DialogService.ShowLoadingAsync();
                var targetAsset = mediaAsset ?? MediaAssetViewModel.MediaAsset;
                var previousOrder = targetAsset.Order;
                if (mediaAsset == null)
                {
                    if (PhotoType.Excluded == flag)
                    {
                        MediaAssetViewModel.MediaAsset.Order = MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded) ?
                            _MediaService.GetNextNameCounterForCategory(SelectedClaimAssetCategory.ClaimAssetCategory.Id) : 0;
                    }
                    // XOR leaves the other flags as they are: a set Cover bit is cleared and a
                    // clear one is set.
                    MediaAssetViewModel.MediaAsset.PhotoType ^= flag;
                }
                else
                {
                    mediaAsset.PhotoType ^= flag;
                }
                if (mediaAsset == null)
                {
                    // Only this screen's asset is bound to the view, so another asset raises no
                    // notification.
                    OnPropertyChanged(flag.ToPropertyName());
                }
                // SaveMediaAsset has already alerted the user on failure. The flag and order are
                // then restored, and the completion action does not run.
                if (await SaveMediaAsset(mediaAsset) == false)
                {
                    targetAsset.PhotoType ^= flag;
                    targetAsset.Order = previousOrder;
                    if (mediaAsset == null)
                    {
                        OnPropertyChanged(flag.ToPropertyName());
                    }
                    return;
                }
                completeAction?.Invoke();
            }
            finally
            {
                // Hidden in finally, so the indicator also goes away on an early return or an
                // exception.
                await DialogService.HideLoadingAsync();
            }
        }

        /// <summary>
        /// Moving an excluded photo out of an area it already has needs confirmation. No raises the
        /// property again so the picker shows the stored area. The first selection during load has
        /// no previous area, so it skips the dialog. Exceptions are logged only.
        /// </summary>
        private async Task SetClaimAssetCategory(ClaimAssetCategoryViewModel category)
        {
            try
            {
                if ((_SelectedClaimAssetCategory is not null) && MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded))
                {
                    await DialogService.ConfirmAsync(AppResources.PictureMovingConfirmation, null, AppResources.Yes,
                        () => ChangeClaimAssetCategory(category),
                        AppResources.No,
                        () => OnPropertyChanged(nameof(SelectedClaimAssetCategory)));
                    return;
                }
                ChangeClaimAssetCategory(category);
            }
            catch (Exception ex)
            {
                ImageDetailsLogException($"Failed to set claim asset category - Claim: {_ClaimsService?.SelectedClaim?.Id}, MediaAssetId: {_MediaAssetId}, Online: {AppService?.Connected}", ex);
            }
        }

        private void ChangeClaimAssetCategory(ClaimAssetCategoryViewModel category)
        {
            ImageDetailsLogDebug($"Changing claim asset category.", nameof(ChangeClaimAssetCategory));

            // SetProperty returns false when the same instance is passed again, and then nothing
            // else happens.
            if (SetProperty(ref _SelectedClaimAssetCategory, category, nameof(ChangeClaimAssetCategory)))
            {
                OnPropertyChanged(nameof(SelectedClaimAssetCategoryName));
                // A null area clears the selection but leaves the asset's area id and saves
                // nothing.
                if ((MediaAssetViewModel == null) || (category == null))
                {
                    ImageDetailsLogDebug($"Claim asset category = null.", nameof(ChangeClaimAssetCategory));
                    return;
                }
                MediaAssetViewModel.MediaAsset.ClaimAssetCategoryId = category.ClaimAssetCategory.Id;
                ImageDetailsLogDebug($"New category Id: {MediaAssetViewModel?.MediaAsset?.ClaimAssetCategoryId}", nameof(ChangeClaimAssetCategory));
                // Saves only when the area differs from the saved original. Example: a photo that
                // is not excluded and moves to a new area gets that area's next name counter as
                // its Order, while an excluded one gets 0.
                if (MediaAssetViewModel.MediaAsset.ClaimAssetCategoryId != _OriginalMediaAsset.ClaimAssetCategoryId)
                {
                    MediaAssetViewModel.MediaAsset.Order = MediaAssetViewModel.MediaAsset.PhotoType.HasFlag(PhotoType.Excluded) ?
                        0 : _MediaService.GetNextNameCounterForCategory(category.ClaimAssetCategory.Id);
                    // Not awaited; on a failed save, SaveMediaAsset restores the original area and
                    // alerts.
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await SaveMediaAsset();
                        ImageDetailsLogDebug($"Media asset is saved.", nameof(ChangeClaimAssetCategory));
                    });
                }
            }
        }
        /// <summary>
        /// CallerMemberName fills method with the caller's name when it is omitted; the message is
        /// logged at the level from app settings.
        /// </summary>
        private void ImageDetailsLogDebug(string message, [CallerMemberName] string method = "?")
        {
            _Log?.LogDebug(GetType().Name, message, AppSettingsService.LogLevel, method);
        }
        /// <summary>
        /// With an exception it logs that exception; with none it writes only a debug entry.
        /// </summary>
        private void ImageDetailsLogException(string message, Exception? ex = null)
        {
            if (ex != null)
            {
                _Log?.LogException(GetType().Name, message, ex, nameof(ImageDetailsLogException));
                return;
            }
            _Log?.LogDebug(GetType().Name, message);
        }
        #endregion
    }
}
