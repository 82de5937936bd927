/*
 * Code-behind for a camera capture page that turns a shutter tap, a flash toolbar toggle and pinch
 * zoom into state on its view model. A tap is ignored while the view model's busy flag is set.
 * Otherwise the page captures an image with a one-minute timeout, copies it into a byte array and
 * passes that to the view model's picture-taken command. The first time the camera view gets a
 * platform handler, the page picks a rear-camera capture resolution and marks the camera ready.
 * Navigation parameters reach the view model through the query-property setter.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.UI.Pages.Gallery;

[QueryProperty(nameof(Parameters), nameof(Parameters))]
public partial class PhotoCapturePage
{
    /// <summary>
    /// Becomes true on the first handler-attached setup and is never cleared, so later handler
    /// changes don't repeat the setup.
    /// </summary>
    private bool _isCameraInitialized;
    private readonly IAppService _appService;
    private readonly PhotoCapturePageViewModel _vm;

    private PhotoCaptureParameters _parameters = null!;
    public PhotoCaptureParameters Parameters
    {
        get => _parameters;
        set
        {
            _parameters = value;

            // Prepare runs only if the binding context is already this view model; otherwise the
            // value is stored but not forwarded.
            if (BindingContext is PhotoCapturePageViewModel viewModel)
            {
                viewModel.Prepare(_parameters);
            }
        }
    }

    public PhotoCapturePage()
    {
        try
        {
            InitializeComponent();

            _appService = ServiceProvider.GetService<IAppService>()!;
            // The XAML must set the binding context during InitializeComponent; a different type
            // makes this cast throw, and the catch below only logs it.
            _vm = (PhotoCapturePageViewModel)BindingContext;
            Content.Margin = new Thickness(0, 0, 0, 35);

            _isCameraInitialized = false;
        }
        catch (Exception e)
        {
            Logger.LogException("Exception", e);
        }
    }


    private void DisposeCamera()
    {
    }

    private void OnTakePhotoClicked(object sender, EventArgs e)
    {
        Logger.LogInformation("OnTakePhotoClicked: Taking a photo.");


        // The busy flag is otherwise cleared by the view model after a photo is handled. This page
        // resets it only when the capture fails or yields no photo.
        if (_vm.IsPictureTaking) return;


        _vm.IsPictureTaking = true;


        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The capture is cancelled after one minute, and the cancellation arrives as an
            // exception in the catch below.
            var cts = new CancellationTokenSource(TimeSpan.FromMinutes(1));

            try
            {
                var photoStream = await CameraPreview.CaptureImage(cts.Token);

                await HandlePhotoCapturedAsync(photoStream);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "OnTakePhotoClicked: Error while take photo button clicked.");

                // Clearing the flag re-enables the shutter, which would otherwise stay blocked
                // after a failure.
                _vm.IsPictureTaking = false;

                await DisplayAlert("Camera Error", "Failed to capture image.", "Okay");
            }
            finally
            {
                cts.Dispose();
            }
        });
    }


    private void UpdateToolbar()
    {
        // The flash button is added only when the toolbar is empty, so ToggleShotFlash can treat
        // index 0 as that button.
        if (ToolbarItems.Any()) return;


        var toggleShotFlashButton = new ToolbarItem(string.Empty, "shot_flash_off", ToggleShotFlash)
        {
            AutomationId = "nav_btn_shotFlashToolbarItem"
        };


        ToolbarItems.Add(toggleShotFlashButton);
    }

    private void ToggleShotFlash()
    {
        // Any mode other than Off, Auto included, falls to the else branch and becomes Off.
        if (_vm.FlashMode == CameraFlashMode.Off)
        {
            _vm.FlashMode = CameraFlashMode.On;

            ToolbarItems[0].IconImageSource = "shot_flash_on";
        }
        else
        {
            _vm.FlashMode = CameraFlashMode.Off;

            ToolbarItems[0].IconImageSource = "shot_flash_off";
        }
    }

    private void PinchGestureRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        switch (e.Status)
        {
            case GestureStatus.Started:
                _vm.ZoomIsChanging = true;

                // The view's scale at gesture start weights each zoom increment for the rest of
                // the gesture.
                _vm.StartPinchScale = CameraPreview.Scale;

                break;
            case GestureStatus.Running:
                _vm.ZoomIsChanging = true;

                // e.Scale is the change since the last update. For example, a start scale of 1, a
                // current value of 2 and e.Scale 1.1 give 2.1. The next line clamps it to between
                // 1 and MaximumZoom, so 0.5 becomes 1.
                _vm.CurrentPinchScale += (e.Scale - 1) * _vm.StartPinchScale;

                _vm.CurrentPinchScale = Math.Min(Math.Max(1, _vm.CurrentPinchScale), _vm.MaximumZoom);

                _vm.CurrentZoom = Convert.ToSingle(_vm.CurrentPinchScale);

                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                _vm.ZoomIsChanging = false;

                break;
        }
    }

    private async Task HandlePhotoCapturedAsync(Stream photoStream)
    {
        Logger.LogInformation("HandlePhotoCapturedAsync: Photo captured.");

        try
        {
            if (photoStream is null)
            {
                Logger.LogWarning("HandlePhotoCapturedAsync: Photo stream is not provided.");

                _vm.IsPictureTaking = false;
            }
            else
            {
                // Disposes the capture stream when the block ends, after the command has finished
                // with the copied bytes.
                await using (photoStream)
                {
                    await using var memoryStream = new MemoryStream();

                    // Rewinds seekable streams so the copy includes every byte, even if the stream
                    // was already read.
                    if (photoStream.CanSeek) photoStream.Position = 0;

                    await photoStream.CopyToAsync(memoryStream);

                    // The command gets its own byte array, so it doesn't depend on the memory
                    // stream, which is disposed when the block ends.
                    await _vm.PictureTakenCommand.ExecuteAsync(memoryStream.ToArray());
                }
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, "HandlePhotoCapturedAsync: Error while capturing a photo.");

            _vm.IsPictureTaking = false;
        }
    }

    private void OnUserInteractionAcquired(object sender, EventArgs e)
    {
    }

    private void OnUserInteractionStopped(object sender, EventArgs e)
    {
    }

    private void SetImageCaptureResolution()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            try
            {
                // The camera view can be gone by the time this queued work runs on the main
                // thread.
                if (CameraPreview is null) return;

                var cameras = await CameraPreview.GetAvailableCameras(cts.Token);

                var camera = cameras.FirstOrDefault(c => c.Position == CameraPosition.Rear);

                if (camera is null) return;

                // Takes the narrowest resolution wider than 1000 pixels; for example, widths 640,
                // 1280 and 1920 select 1280. If none qualifies, the default value is assigned.
                var resolution = camera.SupportedResolutions.Where(r => r.Width > 1000).OrderBy(r => r.Width).FirstOrDefault();

                CameraPreview.ImageCaptureResolution = resolution;
            }
            catch (Exception e)
            {
                Logger.LogException("Error while setting camera capture resolution.", e);
            }
        });
    }

    private void CameraPreview_MediaCaptureFailed(object? sender, MediaCaptureFailedEventArgs e)
    {
        Logger.LogWarning($"{nameof(CameraPreview_HandlerChanged)}: Error while capturing a photo. {e.FailureReason}");
    }

    private void CameraPreview_HandlerChanged(object? sender, EventArgs e)
    {
        try
        {
            Logger.LogInformation($"{nameof(CameraPreview_HandlerChanged)}: {nameof(_isCameraInitialized)} = {_isCameraInitialized}, Is camera handler ready = {CameraPreview.Handler != null}");


            // A null handler means the view isn't attached to a platform control yet, so setup
            // waits for a later handler change.
            if (_isCameraInitialized || CameraPreview.Handler is null) return;

            SetImageCaptureResolution();

            _isCameraInitialized = true;
            _vm.IsCameraReady = true;
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, $"{nameof(CameraPreview_HandlerChanged)}: Error while initializing camera.");
        }
    }
}
