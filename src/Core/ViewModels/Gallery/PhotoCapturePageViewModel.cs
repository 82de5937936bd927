using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.MAUI.Core.ViewModels.Gallery
{
    /// <summary>
    /// Represents the event info required to capture a photo or video, 
    /// sent to the  <see cref="PhotoCapturePage"/> as parameters
    /// </summary>
    public class PhotoCaptureParameters
    {
        /// <summary>
        /// The capture key to match command parameter to correct command
        /// </summary>
        public string? CaptureKey { get; set; }

        /// <summary>
        /// Command called each time a photo has been captured
        /// </summary>
        public Func<PhotoCaptureResult, Task>? OnPhotoCapturedAsync { get; set; }

        /// <summary>
        /// If the subscriber should override photo type, provide it here
        /// </summary>
        public PhotoType? PhotoType { get; set; }

        /// <summary>
        /// If this is true, the method should return a MediaAsset even if the image is saved locally, for use with currently open screens that are caching
        /// and need to create payloads for data and photos.
        /// </summary>
        public bool ShouldReturnMediaAssetIfOffline { get; set; }

        /// <summary>
        /// If true, the camera will close after a photo is captured
        /// </summary>
        public bool CloseCameraOnPhotoCaptured { get; set; }
    }

    public partial class PhotoCapturePageViewModel 
        : BasePageViewModel<PhotoCaptureParameters>
    {
        private readonly  IMediaService _MediaService;
        private AsyncRelayCommand<object>? _pictureTakenCommand;
        private AsyncRelayCommand? _closeCameraCommand;
        readonly IAppSettingsService AppSettingsService;
        private PhotoCaptureParameters _photoCaptureParameters;
        private bool _isCameraReady;
        private bool _isPictureTaking;
        private bool _isRapidMode = true;
        [ObservableProperty]
        string _cameraName;

        [ObservableProperty]
        double _currentPinchScale = 1;

        [ObservableProperty]
        float _currentZoom;

        [ObservableProperty]
        CameraFlashMode _flashMode;

        [ObservableProperty]
        double _maximumZoom = 1;

        [ObservableProperty]
        double _minimumZoom = 1;

        [ObservableProperty]
        CameraInfo _selectedCamera;

        [ObservableProperty]
        double _startPinchScale = 1;

        [ObservableProperty]
        bool _zoomIsChanging;

        public PhotoCapturePageViewModel(
            IMediaService mediaService,
            IAppSettingsService appSettingsService,
            ICameraProvider cameraProvider)
        {
            _MediaService = mediaService;
            AppSettingsService = appSettingsService;
            // Defaults apply until Prepare supplies parameters: no callback, no photo type
            // override, camera stays open.
            _photoCaptureParameters = new PhotoCaptureParameters();

            // Notify initial states
            OnPropertyChanged(nameof(IsCameraReady));
            OnPropertyChanged(nameof(IsPictureTaking));
        }

        public override void ViewAppearing()
        {
            // Logout is blocked while the camera is open and allowed again when the page
            // disappears.
            CanLogout = false;
            base.ViewAppearing();
        }

        public override void ViewDisappearing()
        {
            // Sync starts on every disappearance, whether the page closes after a shot or by other
            // navigation.
            StartMediaSyncInBackground();
            CanLogout = true;

            base.ViewDisappearing();
        }

        public override void Prepare(PhotoCaptureParameters parameters)
        {
            // A null argument keeps the current parameters rather than clearing them.
            if (parameters != null)
            {
                _photoCaptureParameters = parameters;
            }
        }

        private void PhotoCaptureLog(string message, [CallerMemberName] string method = "?")
        {
           _Log?.LogDebug(GetType().Name, message, AppSettingsService.LogLevel, method);
        }

        public override string PageName => AppResources.PhotoCapturePageTitle;

        public bool IsCameraReady
        {
            get => _isCameraReady;
            set
            {
                SetProperty(ref _isCameraReady, value);
                // CanShowPhotoButton derives from both IsCameraReady and IsPictureTaking, so each
                // setter raises it.
                OnPropertyChanged(nameof(CanShowPhotoButton));
            }
        }

        public bool IsPictureTaking
        {
            get => _isPictureTaking;
            set
            {
                SetProperty(ref _isPictureTaking, value);
                OnPropertyChanged(nameof(CanShowPhotoButton));
            }
        }
        public bool IsRapidMode { get=> _isRapidMode; set { _isRapidMode = value; OnPropertyChanged(nameof(IsRapidMode)); } }
        /// <summary>
        /// The button shows only when the camera is ready and no capture is in progress.
        /// </summary>
        public bool CanShowPhotoButton => IsCameraReady && IsPictureTaking == false;

        public AsyncRelayCommand<object> PictureTakenCommand
            => _pictureTakenCommand ??= new AsyncRelayCommand<object>(PictureTaken);

        public AsyncRelayCommand CloseCameraCommand
            => _closeCameraCommand ??= new AsyncRelayCommand(CloseCamera);

        /// <summary>
        /// Handles the PictureTakenCommand on the XAML code.
        /// If the command parameter holds the photo bytes, the photo is added with the last known location
        /// and the result is passed to the subscriber. Any other parameter is ignored.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private async Task PictureTaken(object param)
        { 
            using var _ = _Log.LogInOut();

            // Only raw image bytes are handled; any other parameter returns before the loading
            // dialog is shown.
            if (param is not byte[] picture)
            {
                return;
            }

            try
            {
                await DialogService.ShowLoadingAsync();

                // The last known location is used because it returns without waiting for a new
                // fix; it can be null or stale.
                var location = await Geolocation.GetLastKnownLocationAsync();

                // With no location, 0, 0 is stored, so such photos carry coordinates rather than
                // nulls.
                var mediaAssetResult = await _MediaService.AddPhoto(picture, location?.Latitude ?? 0, location?.Longitude ?? 0, true,
                   _photoCaptureParameters.ShouldReturnMediaAssetIfOffline, _photoCaptureParameters.PhotoType);

                PhotoCaptureLog($"Take pic result: {mediaAssetResult?.Status}, {mediaAssetResult?.Message}");

                // A null result or a missing callback skips notification, but the camera can still
                // close below.
                if (mediaAssetResult != null && _photoCaptureParameters.OnPhotoCapturedAsync != null)
                {
                    var result = new PhotoCaptureResult(_photoCaptureParameters.CaptureKey, mediaAssetResult);

                    // The subscriber is awaited before navigating back, so it receives the result
                    // while this page is still current.
                    await _photoCaptureParameters.OnPhotoCapturedAsync.Invoke(result);
                }

                if (_photoCaptureParameters.CloseCameraOnPhotoCaptured)
                {
                    await NavigationService.GoBackAsync();
                }
              
            }
            catch (Exception e)
            {
                PhotoCaptureLog($"Exception in PictureTaken: {e}");
                // The exception is logged and rethrown to the command; the finally block still
                // resets state.
                throw;
            }
            finally
            {
                // IsPictureTaking is reset on the main thread because it drives bound UI, and runs
                // even after a failure so the photo button reappears.
                await MainThread.InvokeOnMainThreadAsync(() => IsPictureTaking = false);
                await DialogService.HideLoadingAsync();
            }
        }

        private Task CloseCamera()
        {
            return Task.CompletedTask;
        }

        private void StartMediaSyncInBackground()
        {
            try
            {
                // Fire and forget: the catch sees only failures to queue the task, not errors
                // raised inside SyncWithRemote.
                _ = Task.Run(_MediaService.SyncWithRemote);
            }
            catch (Exception e)
            {
                _Log.LogError(e, "Error while syncing captured photos.");
                SendException(e);
            }         
        }

        partial void OnCurrentZoomChanged(float value)
        {

        }

        partial void OnFlashModeChanged(CameraFlashMode value)
        {
        }

        partial void OnSelectedCameraChanged(CameraInfo value)
        {
            CameraName = value.Name + " (" + value.DeviceId + ")";
            MinimumZoom = value.MinimumZoomFactor;
            // The maximum zoom is capped at 16 whatever the camera reports; a camera reporting 30
            // gives 16.
            MaximumZoom = Math.Min(16, value.MaximumZoomFactor);
        }
    }
}
