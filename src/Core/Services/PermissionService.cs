/*
 * Wraps the MAUI Permissions API in a flow that decides, per permission type, whether to show an
 * optional explanation dialog and then the system prompt, or to send the user to the app's
 * settings page. TryAcquirePermission first checks the current status, then asks ISettingsService
 * whether this permission type is being tried for the first time, and picks the branch from those
 * two answers. Dialogs go through IDialogService, and each user choice may be reported to
 * IAppInsightsService through RunAnalyticsEvent, which skips any event whose category or action is
 * null.
 */
using System;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Resources;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Extensions.Logging;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Dialogs;

namespace Lightning.MAUI.Core.Services
{
    public class PermissionService : IPermissionService
    {
        readonly IAppInsightsService _appInsightsService;
        readonly IDialogService _DialogService;
        readonly ISettingsService _SettingsService;
        readonly ILegacyThreadDispatcher _legacyThreadDispatcher;

        /// <summary>
        /// The logger is used only for the creation message and is not kept.
        /// </summary>
        public PermissionService(
            IAppInsightsService appInsightsService,
            IDialogService dialogService,
            ISettingsService settingsService,
            ILogger<PermissionService> logProvider,
            ILegacyThreadDispatcher legacyThreadDispatcher
        )
        {
            logProvider.LogDebug($"Creating Permission Service");

            _appInsightsService = appInsightsService;
            _DialogService = dialogService;
            _SettingsService = settingsService;
            _legacyThreadDispatcher = legacyThreadDispatcher;
        }

        /// <summary>
        /// These three platform calls are virtual so a subclass can replace them, and
        /// TryAcquirePermission reaches the platform only through them.
        /// </summary>
        public virtual Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Permissions.CheckStatusAsync<T>();
        }

        public virtual Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            return Permissions.RequestAsync<T>();
        }

        public virtual void OpenAppSettings()
        {
            AppInfo.ShowSettingsUI();
        }

        /// <summary>
        /// Tries to acquire a specific permission.
        /// If the permission is not yet granted, the user will see a prompt to go to settings and configure the permission manually
        /// </summary>
        /// <param name="args">Permission configuration</param>
        /// <returns>Whether the permission was granted or not</returns>
        public async Task<bool> TryAcquirePermission<T>(TryAcquirePermissionArgs<T> args) where T : BasePermission, new()
        {
            var permissionStatus = await this.CheckPermissionStatusAsync<T>();

            if (permissionStatus == PermissionStatus.Granted) return true;

            // This is reached only when the permission is not granted. With SettingsService this
            // read also clears the stored flag, so it returns true just once per permission type
            // name.
            var isPermissionFirstTimeUse = _SettingsService.CheckFirstTimeUse(args.PermissionType);

            // Unknown status or first use leads to the in-app explanation and the system prompt.
            // Any other non-granted status on a later call, such as Denied, skips the prompt and
            // falls through to the settings reminder.
            if (permissionStatus == PermissionStatus.Unknown || isPermissionFirstTimeUse)
            {
                if (!await this.ShowFirstDialog(args))
                    return false;

                // The system prompt runs only after the explanation dialog was accepted or
                // skipped, and its answer decides which analytics event is sent.
                permissionStatus = await this.RequestPermissionAsync<T>();

                if (permissionStatus == PermissionStatus.Granted)
                {
                    RunAnalyticsEvent(args.AnalyticsPermissionsGrantedCategory, args.AnalyticsPermissionsGrantedAction, args.AnalyticsPermissionsGrantedLabel);

                    return true;
                }

                RunAnalyticsEvent(args.AnalyticsPermissionsDeniedCategory, args.AnalyticsPermissionsDeniedAction, args.AnalyticsPermissionsDeniedLabel);

                return false;
            }

            // The user previously denied the request, remind them to enable the permission in the phone settings
            await _DialogService.ConfirmAsync(
                args.GoToSettingsMessage,
                args.GoToSettingsHeader,
                AppResources.SettingsConfirm,
                () =>
                {
                    RunAnalyticsEvent(args.AnalyticsSettingsCategory, args.AnalyticsSettingsAction, args.AnalyticsSettingsLabel);

                    OpenAppSettings();
                },
                AppResources.DialogNotNow,
                () =>
                {
                    RunAnalyticsEvent(args.AnalyticsSettingsCancelledCategory, args.AnalyticsSettingsCancelledAction, args.AnalyticsSettingsCancelledLabel);
                }
            );

            // Returns false even when the user chose to open settings, because any change made
            // there is only seen by a later status check.
            return false;
        }

        /// <summary>
        /// Returns true without showing anything when either the header or the message is null, so
        /// callers that leave both unset go straight to the system prompt. Otherwise the answer
        /// comes from a TaskCompletionSource that the Yes or Not now callback completes, because
        /// ConfirmAsync reports the choice through callbacks rather than a return value.
        /// </summary>
        private async Task<bool> ShowFirstDialog<T>(TryAcquirePermissionArgs<T> args) where T : BasePermission
        {
            if (args.AskPermissionsHeader == null || args.AskPermissionsMessage == null)
                return true;

            RunAnalyticsEvent(args.AnalyticsPreAskPermissionsCategory, args.AnalyticsPreAskPermissionsAction, args.AnalyticsPreAskPermissionsLabel);

            var dialogFinished = new TaskCompletionSource<bool>();

            await _DialogService.ConfirmAsync(
                args.AskPermissionsMessage,
                args.AskPermissionsHeader,
                AppResources.Yes,
                () =>
                {
                    RunAnalyticsEvent(args.AnalyticsAskPermissionsCategory, args.AnalyticsAskPermissionsAction, args.AnalyticsAskPermissionsLabel);

                    dialogFinished.SetResult(true);
                },
                AppResources.DialogNotNow,
                () =>
                {
                    RunAnalyticsEvent(args.AnalyticsAskPermissionsCancelledCategory, args.AnalyticsAskPermissionsCancelledAction, args.AnalyticsAskPermissionsCancelledLabel);

                    dialogFinished.SetResult(false);
                }
            );

            return await dialogFinished.Task;
        }

        /// <summary>
        /// Category and action are required, and label is optional: a null label selects the
        /// two-argument overload. For example, category "PERMISSION" with a null action sends
        /// nothing.
        /// </summary>
        private void RunAnalyticsEvent(string category, string action, string label)
        {
            if (category == null || action == null) return;

            if (label == null)
            {
                _appInsightsService.TrackEvent(category, action);
            }
            else
            {
                _appInsightsService.TrackEvent(category, action, label);
            }
        }
    }
}
