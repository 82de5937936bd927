/*
 * Captures a photo and stores it with the device's last known location. Before that it checks that
 * a camera exists, acquires the camera permission and, when the configured platform is Android,
 * the storage-write permission. Permission requests are delegated to IPermissionService with
 * arguments that set only the go-to-settings dialog texts and their analytics events, so no
 * explanation dialog is shown before the system prompt. IsCameraAvailable and IsPermissionsGranted
 * expose the same checks separately, and every step writes a debug log entry tagged with the
 * calling method's name.
 */
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Extensions.Logging;
using Lightning.MAUI.Core.Plugins.Media;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Resources;
using Microsoft.Maui.Devices.Sensors;

namespace Lightning.MAUI.Core.Services
{
    public class PhotoCaptureService : IPhotoCaptureService
    {
        readonly ILogger<PhotoCaptureService> _Log;

        readonly ICameraService _CameraService;
        readonly IMediaService _MediaService;
        readonly IPermissionService _PermissionService;
        private readonly IAppSettings _appSettings;

        public PhotoCaptureService(
            ICameraService cameraService,
            IPermissionService permissionService,
            IMediaService mediaService,
            IAppSettings appSettings,
            ILogger<PhotoCaptureService> logProvider)
        {
            _Log = logProvider;
            PhotoCaptureLog("Creating PhotoCaptureService");

            _CameraService = cameraService;
            _PermissionService = permissionService;
            _MediaService = mediaService;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Returns no result: each failed check, a null picture and any exception only end in a log
        /// entry, so callers cannot tell a saved photo from a skipped one.
        /// </summary>
        public async Task CapturePhotoToGallery()
        {
            try
            {
                if (!_CameraService.IsCameraAvailable())
                {
                    PhotoCaptureLog("No camera available!");
                    return;
                }

                if (!(await TryGetCameraPermission()))
                {
                    PhotoCaptureLog("Doesn't have camera permission.");
                    return;
                }

                // The platform string is compared exactly, so only the value "Android" triggers
                // the storage check. It comes after the camera permission, so a user who refuses
                // the camera is never asked for storage.
                if (_appSettings.Platform == "Android")
                {
                    if (!(await TryGetStoragePermission()))
                    {
                        PhotoCaptureLog("Doesn't have storage permission.");
                        return;
                    }
                }

                PhotoCaptureLog("Call taking photo on CameraService");
                var picture = await _CameraService.TakePhotoAsync();

                if (picture != null)
                {
                    // A null location becomes latitude 0 and longitude 0, so a photo taken without
                    // any known position is still added.
                    var coordinates = await Geolocation.GetLastKnownLocationAsync();
                    await _MediaService.AddPhoto(picture, coordinates?.Latitude ?? 0, coordinates?.Longitude ?? 0, false, false);
                    PhotoCaptureLog("Photo has been added.");
                }
                else
                {
                    PhotoCaptureLog("Picture is null.");
                }
            }
            catch (Exception ex)
            {
                PhotoCaptureLog($"Exception: {ex}");
            }
        }

        public bool IsCameraAvailable()
        {
            if (!_CameraService.IsCameraAvailable())
            {
                PhotoCaptureLog("No camera available!");
                return false;
            }

            PhotoCaptureLog("Camera available!");
            return true;
        }

        /// <summary>
        /// This can prompt the user, because TryAcquirePermission shows the system prompt or the
        /// settings dialog when a permission is missing. It stops at the first refusal.
        /// </summary>
        public async Task<bool> IsPermissionsGranted()
        {
            if (!(await TryGetCameraPermission()))
            {
                PhotoCaptureLog("Doesn't have camera permission.");
                return false;
            }

            if(_appSettings.Platform == "Android")
            {
                if (!(await TryGetStoragePermission()))
                {
                    PhotoCaptureLog("Doesn't have storage permission.");
                    return false;
                }
            }

            return true;
        }

        Task<bool> TryGetCameraPermission()
        {
            // With AskPermissionsHeader and AskPermissionsMessage unset, ShowFirstDialog returns
            // true at once. The granted, denied and pre-ask analytics fields are null, so
            // RunAnalyticsEvent skips those events.
            var config = new TryAcquirePermissionArgs<Camera>
            {
                GoToSettingsMessage = AppResources.CameraPermissionDeniedMessage,
                GoToSettingsHeader = AppResources.CameraPermissionDeniedHeader,
                AnalyticsSettingsCategory = "PERMISSION",
                AnalyticsSettingsAction = "PERMISSION_ALLOW_CAMERA_SETTINGS",
                AnalyticsSettingsLabel = "User opened settings to enable camera permissions after previously denying permission.",
                AnalyticsSettingsCancelledCategory = "PERMISSION",
                AnalyticsSettingsCancelledAction = "PERMISSION_ALLOW_CAMERA_CANCELLED",
                AnalyticsSettingsCancelledLabel = "User did not go to settings to re-enable camera permissions."
            };

            PhotoCaptureLog("Get camera permission from PermissionService.");
            return _PermissionService.TryAcquirePermission(config);
        }

        Task<bool> TryGetStoragePermission()
        {
            // Same shape as the camera request, with storage texts and action names.
            var config = new TryAcquirePermissionArgs<StorageWrite>
            {
                GoToSettingsMessage = AppResources.StoragePermissionDeniedMessage,
                GoToSettingsHeader = AppResources.StoragePermissionDeniedHeader,
                AnalyticsSettingsCategory = "PERMISSION",
                AnalyticsSettingsAction = "PERMISSION_ALLOW_STORAGE_SETTINGS",
                AnalyticsSettingsLabel = "User opened settings to enable storage permissions after previously denying permission.",
                AnalyticsSettingsCancelledCategory = "PERMISSION",
                AnalyticsSettingsCancelledAction = "PERMISSION_ALLOW_STORAGE_CANCELLED",
                AnalyticsSettingsCancelledLabel = "User did not go to settings to re-enable storage permissions."
            };

            PhotoCaptureLog("Get storage permission from PermissionService.");
            return _PermissionService.TryAcquirePermission(config);
        }

        /// <summary>
        /// CallerMemberName fills method with the caller's name, for example
        /// "CapturePhotoToGallery", so messages need not repeat it.
        /// </summary>
        void PhotoCaptureLog(string message, [CallerMemberName] string method = null)
        {
            _Log?.LogDebug("PhotoCaptureService - {method}: {message}", method, message);
        }
    }
}
