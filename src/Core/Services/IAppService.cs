/*
 * Application-wide contract for lifecycle and user interaction events, claim notification events
 * carrying typed payloads, idle time and connectivity state. Callers report what happened through
 * Raise methods whose names mirror the events. Notification responses can be marked and read back
 * later.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Shared;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using System;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IAppService
{
    event EventHandler ConnectivityChanged;

    event EventHandler OnUserInteractionStopped;

    event EventHandler DidEnterBackground;

    event EventHandler DidEnterForeground;

    event EventHandler OnUserInteractionAcquired;

    event EventHandler SessionTimeoutOccured;

    /// <summary>
    /// The event argument is a nullable tuple, so handlers can receive null.
    /// </summary>
    event EventHandler<(NotificationType NotificationType, BasePayload BasePayload)?> OnUserInteractedWithNotification;

    event EventHandler<ClaimAssignedPayload> OnClaimAssignedNotification;

    event EventHandler<ClaimUpdatedPayload> OnClaimUpdatedNotification;

    event EventHandler<ClaimUnassignedPayload> OnClaimUnassignedNotification;

    event EventHandler<ClaimRejectedPayload> OnClaimRejectedNotification;

    event EventHandler<TneSyncPayload> OnTneSyncNotification;

    bool Initialized { get; }

    bool Connected { get; }

    /// <summary>
    /// Settable flag read alongside the notification events and the Raise calls.
    /// </summary>
    bool IsRaiseNotification { get; set; }

    /// <summary>
    /// Idle time is settable here, while IAuthenticationService exposes its own IdleTime as
    /// read-only.
    /// </summary>
    TimeSpan IdleTime { get; set; }

    Task Init();

    void RaiseOnUserInteractionStopped();

    void RaiseEnterBackground();

    void RaiseEnterForeground();

    void RaiseOnUserInteractionAcquired();

    /// <summary>
    /// The payload arrives as a raw string, unlike the typed payload events, and silent defaults to
    /// false.
    /// </summary>
    void RaiseNotificationReceived(NotificationType type, string payload, bool silent = false);

    void SetUserRespondedToNotification();

    /// <summary>
    /// Registers the device's push token with the server for the signed-in user.
    /// </summary>
    Task<ServiceResult> RegisterForPushNotificationsAsync();

    (NotificationType NotificationType, BasePayload BasePayload)? GetLastInteractedNotification(bool popResult = false);

    /// <summary>
    /// pageName is optional and defaults to null, and canLogout is passed with each activity
    /// update.
    /// </summary>
    void UpdateUserActivity(UserActivity userActivity, bool canLogout, string pageName = null);
}
