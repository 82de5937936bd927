namespace Lightning.MAUI.Core.Services;
/// <summary>
/// Responsible for capturing photos with a device camera.
/// </summary>
public interface IPhotoCaptureService
{
    /// <summary>
    /// Capture a photo and automatically save it to the device gallery.
    /// </summary>
    Task CapturePhotoToGallery();

    /// <summary>
    /// Gets whether the camera is available for capturing photos.
    /// </summary>
    bool IsCameraAvailable();

    /// <summary>
    /// Returns a task that can be used to await whether the required permissions are granted.
    /// </summary>
    /// <returns>A task that return <c>true</c> if the required permissions are granted, otherwise returns <c>false</c>.</returns>
    Task<bool> IsPermissionsGranted();
}
