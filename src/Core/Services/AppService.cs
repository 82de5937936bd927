/*
 * Tracks backend reachability, app lifecycle, push-notification payloads and idle-session timeout,
 * and raises an event for each. Network changes are debounced, then a backend ping sets Connected,
 * and ConnectivityChanged fires only when that value flips. Claim payloads that arrive before the
 * database worker is initialized are parked in per-type fields with wait flags, and OnUserChanged
 * replays them. Idle tracking stores the last activity ticks in Preferences and runs a cancellable
 * delay whose token source is shared under a lock; when the delay runs out, SessionTimeoutOccured
 * is raised.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Plugins.Network;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System.Diagnostics.CodeAnalysis;
using ConnectivityChangedEventArgs = Lightning.MAUI.Core.Plugins.Network.ConnectivityChangedEventArgs;
using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;

namespace Lightning.MAUI.Core.Services;

[SuppressMessage("Maintainability", "CA1506: Avoid excessive class coupling", Justification = "Bummer")]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Bloot")]
public class AppService : IAppService
{
	/// <summary>
	/// Span without activity after which SessionTimeoutOccured fires; it is read when a monitor
	/// starts, so a change affects only monitors started afterwards.
	/// </summary>
	public TimeSpan IdleTime { get; set; } = TimeSpan.FromMinutes(AppConstants.DEFAULT_IDLE_MINUTES);
	/// <summary>
	/// Milliseconds SetConnectivity waits before reading the connection state, so a burst of
	/// network changes ends in a single ping.
	/// </summary>
	const int DEBOUNCE_DELAY   = 700;
	/// <summary>
	/// Preferences key holding the UTC ticks of the last page appearance; CheckUserActivity
	/// measures idle time from it.
	/// </summary>
	const string LAST_USER_ACTIVITY_TIME_KEY = "LAST_USER_ACTIVITY_TIME";
	/// <summary>
	/// Set by SetUserRespondedToNotification; GetLastInteractedNotification consumes and clears it.
	/// </summary>
	bool _UserInteractedWithNotification;
	readonly INetworkService            _NetworkService;
	readonly IDatabaseWorker           _DataService;
	readonly ITestServiceClient         _TestService;
	readonly IUserService               _UserService;
	readonly INotificationServiceClient _NotificationService;
	readonly ILaunchedNotificationChecker _LaunchedNotificationChecker;
	readonly ILogger<AppService>        _Log;
	protected readonly IServiceProvider ServiceProvider;
	readonly IAppSettingsService AppSettingsService;

	/// <summary>
	/// One slot per claim type for payloads deferred until the database worker is initialized; a
	/// second deferred payload of the same type overwrites the first.
	/// </summary>
	string _PushAssignPayload   = string.Empty;
	string _PushUpdatePayload   = string.Empty;
	string _PushUnassignPayload = string.Empty;
	string _PushRejectPayload   = string.Empty;

	/// <summary>
	/// Start time of the latest SetConnectivity call, compared after the delay to debounce
	/// overlapping calls.
	/// </summary>
	DateTime _StateDate;

	/// <summary>
	/// Wait flags paired with the payload fields; OnUserChanged reads them to decide what to
	/// replay.
	/// </summary>
	bool _WaitResume;
	bool _WaitPushAssign;
	bool _WaitPushUpdate;
	bool _WaitPushUnassign;
	bool _WaitPushReject;

	/// <summary>
	/// True from EnterForeground until the next page event or background; on Android it makes the
	/// first PageAppeared after resume check the elapsed idle time instead of resetting it.
	/// </summary>
	bool _EnteringForeground;
	/// <summary>
	/// Token source of the running idle monitor; it is replaced, cancelled and disposed only under
	/// _UserActivityLock.
	/// </summary>
	CancellationTokenSource _LastUserActivityCTS;
	readonly object _UserActivityLock = new();

	(NotificationType NotificationType, BasePayload BasePayload)? _LastNotification;

	public AppService (
		INetworkService networkService,
		IDatabaseWorker dataService,
		ITestServiceClient testService,
		IUserService userService,
		INotificationServiceClient notificationService,
		ILaunchedNotificationChecker launchedNotificationChecker,
		IAppSettings appSettings,
		ILogger<AppService> logProvider,
		IServiceProvider serviceProvider,
		IAppSettingsService appSettingsService)
	{
		ServiceProvider = serviceProvider;

		_Log = logProvider;
		_Log.LogDebug("Creating AppService\r\n" +
			$"We are up and running\r\n" +
			$"APP VERSION: {appSettings.Version}\r\n" +
			$"APP BUILD: {appSettings.BuildNumber}\r\n" +
			$"APP PLATFORM: {appSettings.Platform}", "ctor");

		_LaunchedNotificationChecker = launchedNotificationChecker;

		_NetworkService      = networkService;
		_DataService         = dataService;
		_TestService         = testService;
		_UserService         = userService;
		_NotificationService = notificationService;
		AppSettingsService = appSettingsService;

		// A user change is the trigger that registers for push and replays deferred resume and
		// claim notifications.
		_UserService.UserChanged += OnUserChanged;

		_NetworkService.ConnectivityChanged += NetworkServiceConnectivityChanged;
	}

	/// <summary>
	/// Set by SetConnectivity after its first completed check, whether the device was offline or
	/// the ping ran.
	/// </summary>
	public bool Initialized { get; set; }

	public bool Connected { get; private set; }

	public bool IsRaiseNotification { get; set; } = false;

	/// <summary>
	/// On Android the idle check after resume waits for PageAppeared; on other platforms
	/// EnterForeground runs it directly.
	/// </summary>
	protected bool HasInnerLifeCycleAfterBackground => DeviceInfo.Platform == DevicePlatform.Android;

	public event EventHandler? ConnectivityChanged;

	public event EventHandler? OnUserInteractionStopped;

	public event EventHandler? DidEnterBackground;

	public event EventHandler? DidEnterForeground;

	public event EventHandler? OnUserInteractionAcquired;

	public event EventHandler? SessionTimeoutOccured;

	public event EventHandler<(NotificationType NotificationType, BasePayload BasePayload)?>? OnUserInteractedWithNotification;

	public event EventHandler<ClaimAssignedPayload>? OnClaimAssignedNotification;

	public event EventHandler<ClaimUpdatedPayload>? OnClaimUpdatedNotification;

	public event EventHandler<ClaimUnassignedPayload>? OnClaimUnassignedNotification;

	public event EventHandler<ClaimRejectedPayload>? OnClaimRejectedNotification;

	public event EventHandler<TneSyncPayload>? OnTneSyncNotification;

	/// <summary>
	/// Awaits a full connectivity check, including the debounce delay and a possible ping, before
	/// returning.
	/// </summary>
	public async Task Init()
	{
		_NetworkService.Init();

		await SetConnectivity();
	}

	async Task SetConnectivity()
	{
		// Captured before the delay so the finally block can compare it with the result; if the
		// ping throws, the empty catch leaves Connected unchanged and no event fires.
		bool old = Connected;

		_Log.LogDebug($"Connectivity has changed - waiting for activity to settle ({DEBOUNCE_DELAY}ms...(Old value: {old})");
		try
		{
			var stamp = _StateDate = DateTime.Now;

			await Task.Delay(DEBOUNCE_DELAY);

			// Each call stamps _StateDate before its delay, so a call that finds a newer stamp
			// less than DEBOUNCE_DELAY old returns and lets the later call decide. With changes at
			// 0 ms and 300 ms, only the second call checks at 1000 ms. A call that finds its own
			// stamp goes on, even when the timer woke it a little early.
			if (_StateDate != stamp && DateTime.Now.Subtract(_StateDate).TotalMilliseconds < DEBOUNCE_DELAY)
				return;

			_Log.LogDebug($"Connectivity has changed...");

			// When the device is offline, Connected becomes false without a ping.
			bool isConnected = _NetworkService.ConnectionState;

			if (!isConnected)
			{
				_Log.LogDebug($"Connectivity has changed - NOT connected to the internet...");

				Connected = false;

				if (!Initialized)
					Initialized = true;

				return;
			}

			_Log.LogDebug($"Connected to internet, Pinging backend...");

			// Connected reflects whether the backend answered the ping, not just whether the
			// device has a network.
			ServiceResult result = await _TestService.PingAsync();

			Connected = result.Status == ServiceResultStatus.Success;

			_Log.LogDebug($"Ping success: {Connected}...");

			if (!Initialized)
				Initialized = true;
		}
		catch
		{
		}
		finally
		{
			// Fires only on a flip, for example false to true after a successful ping; a failed
			// ping while already disconnected just logs that nothing changed.
			if (old != Connected)
			{
				ConnectivityChanged?.Invoke(this, new EventArgs());
				_Log.LogInformation($"{nameof(SetConnectivity)}: {nameof(ConnectivityChanged)} event invoked. Online = {Connected}");
			}
			else
				_Log.LogDebug("Nothing has changed.");
		}
	}

	public void RaiseEnterBackground()
	{
		using var _ = _Log.LogInOut();
		DidEnterBackground?.Invoke(this, EventArgs.Empty);

		// Passing EnterBackground cancels any running idle monitor.
		UpdateUserActivity(UserActivity.EnterBackground, false);
	}

	public void RaiseEnterForeground()
	{
		using var _ = _Log.LogInOut();
		DidEnterForeground?.Invoke(this, EventArgs.Empty);

		// canLogout is true only where HasInnerLifeCycleAfterBackground is false, so on Android
		// the idle check is left to the next PageAppeared.
		UpdateUserActivity(UserActivity.EnterForeground, !HasInnerLifeCycleAfterBackground);
	}

	public void RaiseNotificationReceived(NotificationType type, string payload, bool silent = false)
	{
		_Log.LogDebug($"Notification received: {type} {payload}");

		// While IsRaiseNotification is false, its default, payloads are dropped rather than
		// deferred.
		if (IsRaiseNotification is false)
			return;

		switch (type)
		{
			case NotificationType.ClaimAssignedNotification:
			RaiseClaimAssignedNotification(payload, silent);
			break;
			case NotificationType.ClaimUpdatedNotification:
			RaiseClaimUpdatedNotification(payload, silent);
			break;
			case NotificationType.ClaimUnassignedNotification:
			RaiseClaimUnassignedNotification(payload, silent);
			break;
			case NotificationType.ClaimRejectedNotification:
			RaiseClaimRejectedNotification(payload, silent);
			break;
			// Sync notifications take no silent flag and are never deferred.
			case NotificationType.TneSyncNotification:
			RaiseTneSyncNotification(payload);
			break;
		}
	}

	public void RaiseOnUserInteractionStopped()
		=> OnUserInteractionStopped?.Invoke(this, EventArgs.Empty);

	public void RaiseOnUserInteractionAcquired()
	{
		using var _ = _Log.LogInOut();
		// If the database worker is not ready, the request is remembered and OnUserChanged runs
		// this method again.
		if (_DataService!.Initialized is false)
		{
			_WaitResume = true;
			return;
		}

		_WaitResume = false;

		OnUserInteractionAcquired?.Invoke(this, EventArgs.Empty);
	}

	public void SetUserRespondedToNotification()
	{
		_UserInteractedWithNotification = true;
		// Passes the last parsed notification, which is null if none has been recorded.
		OnUserInteractedWithNotification?.Invoke(this, _LastNotification);
	}

	/// <summary>
	/// Defers the payload if the database worker is not ready; otherwise it clears the deferral,
	/// parses, records and raises. The update, unassign and reject methods follow the same steps.
	/// </summary>
	void RaiseClaimAssignedNotification(string payload, bool silent = false)
	{
		if (_DataService!.Initialized is false)
		{
			_PushAssignPayload = payload;
			_WaitPushAssign    = true;
			return;
		}

		_WaitPushAssign    = false;
		_PushAssignPayload = string.Empty;

		ClaimAssignedPayload? notification;
		try
		{
			notification = JsonConvert.DeserializeObject<ClaimAssignedPayload>(payload);
		}
		catch (Exception ex)
		{
			_Log.LogDebugException(nameof(AppService), $"Error deserializing payload!\r\n{payload}", ex);
			return;
		}

		// Recorded even when silent, so GetLastInteractedNotification can still return it.
		_LastNotification = (NotificationType.ClaimAssignedNotification, notification);

		if (silent is false)
			OnClaimAssignedNotification?.Invoke(this, notification);
	}

	void RaiseClaimUpdatedNotification(string payload, bool silent = false)
	{
		if (_DataService!.Initialized is false)
		{
			_PushUpdatePayload = payload;
			_WaitPushUpdate    = true;
			return;
		}

		_WaitPushUpdate    = false;
		_PushUpdatePayload = string.Empty;

		ClaimUpdatedPayload? notification;
		try
		{
			notification = JsonConvert.DeserializeObject<ClaimUpdatedPayload>(payload);
		}
		catch (Exception ex)
		{
			_Log.LogDebugException(nameof(AppService), $"Error deserializing payload!\r\n{payload}", ex);
			return;
		}

		_LastNotification = (NotificationType.ClaimUpdatedNotification, notification);

		if (silent is false)
			OnClaimUpdatedNotification?.Invoke(this, notification);
	}

	void RaiseClaimUnassignedNotification(string payload, bool silent = false)
	{
		if (_DataService!.Initialized is false)
		{
			_PushUnassignPayload = payload;
			_WaitPushUnassign    = true;
			return;
		}

		_WaitPushUnassign    = false;
		_PushUnassignPayload = string.Empty;

		ClaimUnassignedPayload? notification;
		try
		{
			notification = JsonConvert.DeserializeObject<ClaimUnassignedPayload>(payload);
		}
		catch (Exception ex)
		{
			_Log.LogDebugException(nameof(AppService), $"Error deserializing payload!\r\n{payload}", ex);
			return;
		}

		_LastNotification = (NotificationType.ClaimUnassignedNotification, notification);

		if (silent is false)
			OnClaimUnassignedNotification?.Invoke(this, notification);
	}

	void RaiseClaimRejectedNotification(string payload, bool silent = false)
	{
		if (_DataService!.Initialized is false)
		{
			_PushRejectPayload = payload;
			_WaitPushReject    = true;
			return;
		}

		_WaitPushReject    = false;
		_PushRejectPayload = string.Empty;

		ClaimRejectedPayload? notification;
		try
		{
			notification = JsonConvert.DeserializeObject<ClaimRejectedPayload>(payload);
		}
		catch (Exception ex)
		{
			_Log.LogDebugException(nameof(AppService), $"Error deserializing payload!\r\n{payload}", ex);
			return;
		}

		_LastNotification = (NotificationType.ClaimRejectedNotification, notification);

		if (silent is false)
			OnClaimRejectedNotification?.Invoke(this, notification);
	}

	void RaiseTneSyncNotification(string payload)
	{
		using var _ = _Log.LogInOut();

		// Unlike the claim types, a sync payload that arrives before initialization is dropped.
		if (_DataService!.Initialized is false)
			return;

		TneSyncPayload? notification;
		try
		{
			notification = JsonConvert.DeserializeObject<TneSyncPayload>(payload);
		}
		catch (Exception ex)
		{
			_Log.LogDebugException(nameof(AppService), $"Error deserializing payload!\r\n{payload}", ex);
			return;
		}

		_LastNotification = (NotificationType.TneSyncNotification, notification);

		OnTneSyncNotification?.Invoke(this, notification);
	}
	public async Task<ServiceResult> RegisterForPushNotificationsAsync()
	{
		using var _ = _Log.LogInOut();

		// Without an authenticated user, an Error result is returned and no request is sent.
		if (_UserService.User is null || _UserService.User!.Authenticated is false)
		{
			_Log.LogDebug("User is either null or not authenticated.");
			return new()
			{
				Status = ServiceResultStatus.Error,
				Message = "You need to be authenticated to register for push notifications"
			};
		}

		try
		{
			_Log.LogDebug("Preparing to send data.");

			// Resolved at call time from the service provider, not injected through the
			// constructor.
			IAuthenticationService authService = ServiceProvider.GetService<IAuthenticationService>()!;
			ServiceResult? regResult = await _NotificationService.DeviceRegisterAsync(authService.DeviceInfo);

			// A null result is turned into an exception so that it ends up in the catch and
			// returns an Error result.
			if (regResult is null)
				throw new Exception();

			_Log.LogDebug($"Done registering for push notifications.");

			return regResult;
		}
		catch (Exception ex)
		{
			_Log.LogException(nameof(AppService), $"Failed to register for push notifications.", ex);
			return new()
			{
				Status = ServiceResultStatus.Error
			};
		}
	}

	/// <summary>
	/// Foreground may start an idle check, PageAppeared either checks elapsed time or resets the
	/// stored time and starts a full countdown, and PageDisappeared or EnterBackground cancels the
	/// running monitor.
	/// </summary>
	public void UpdateUserActivity(UserActivity userActivity, bool canLogout, string? pageName = null)
	{
		_Log.LogDebug($"{userActivity.GetDescription()} can logout = {canLogout}," +
				 $" is entering foreground = {_EnteringForeground}, HasInnerLifeCycleAfterBackground = {HasInnerLifeCycleAfterBackground}" +
				 $"{(string.IsNullOrEmpty(pageName) ? String.Empty : ", " + pageName + " page")}");

		switch (userActivity)
		{
			case UserActivity.EnterForeground:
				_EnteringForeground = true;
				if (canLogout)
				{
					// Runs on the thread pool without being awaited, so the caller is not held up
					// for the length of the countdown.
					Task.Run(CheckUserActivity).ConfigureAwait(false);
				}
				break;

			case UserActivity.PageAppeared:
				if (HasInnerLifeCycleAfterBackground && _EnteringForeground)
				{
					if (canLogout)
					{
						Task.Run(CheckUserActivity).ConfigureAwait(false);
					}
				}
				else
				{
					// A normal page appearance counts as activity, resetting the stored time
					// before a full IdleTime countdown starts.
					Preferences.Set(LAST_USER_ACTIVITY_TIME_KEY, DateTime.UtcNow.Ticks);
					if (canLogout)
					{
						Task.Run(async () => await MonitorUserActivity(IdleTime)).ConfigureAwait(false);
					}

				}
				_EnteringForeground = false;
				break;

			case UserActivity.PageDisappeared:
			case UserActivity.EnterBackground:
				_EnteringForeground = false;
				// Cancelling makes the pending Task.Delay throw TaskCanceledException, which
				// MonitorUserActivity logs and swallows.
				lock (_UserActivityLock)
					_LastUserActivityCTS?.Cancel();
				break;
		}
	}

	async Task CheckUserActivity()
	{
		DateTime utcNow      = DateTime.UtcNow;
		// Defaults to now, so with no stored value the elapsed time is zero and a full IdleTime
		// countdown starts.
		var      lastUserTicks = Preferences.Get(LAST_USER_ACTIVITY_TIME_KEY, utcNow.Ticks);
		DateTime lastUserTime   = new DateTime(lastUserTicks);
		TimeSpan elapsedSpan    = utcNow - lastUserTime;

		_Log.LogDebug($"UTC now - {utcNow}, lastUserActivityTime - {lastUserTime}");

		// With IdleTime 10 minutes, a last activity 12 minutes ago times out at once; one 7
		// minutes ago starts a 3-minute monitor.
		if (elapsedSpan >= IdleTime)
		{
			// can logout
			SessionTimeoutOccured?.Invoke(this, new EventArgs());
		}
		else
		{
			TimeSpan restSessionSpan = IdleTime - elapsedSpan;
			await MonitorUserActivity(restSessionSpan).ConfigureAwait(false);
		}
	}

	async Task MonitorUserActivity(TimeSpan idleTime)
	{
		try
		{
			CancellationTokenSource cts;
			lock (_UserActivityLock)
			{
				// we could be already monitoring user activity
				if (_LastUserActivityCTS != null)
				{
					// Cancels the previous countdown so that only the newest monitor can raise a
					// timeout.
					CleanupLastUserActivityCTS();
				}
				cts = _LastUserActivityCTS = new CancellationTokenSource();
			}
			_Log.LogDebug($"Started - idle time is {idleTime}");

			await Task.Delay(idleTime, cts.Token);
			lock (_UserActivityLock)
			{
				// a newer monitor has taken over
				if (_LastUserActivityCTS != cts)
					return;
				CleanupLastUserActivityCTS();
			}

			_Log.LogDebug("Finished - logout(false)");
			SessionTimeoutOccured?.Invoke(this, new EventArgs());
		}
		catch (TaskCanceledException)
		{
			_Log.LogDebug("Monitoring activity stopped");
			// activity restarted while waiting to logout
		}
		catch (Exception ex)
		{
			// Any other failure also raises SessionTimeoutOccured, so an unexpected error still
			// ends the session.
			_Log.LogDebugException(GetType().Name, "Exception: " + ex.Message, ex);
			SessionTimeoutOccured?.Invoke(this, new EventArgs());
		}
	}

	/// <summary>
	/// Callers hold _UserActivityLock and have checked that the field is set.
	/// </summary>
	void CleanupLastUserActivityCTS()
	{
		_LastUserActivityCTS.Cancel();
		_LastUserActivityCTS.Dispose();
		_LastUserActivityCTS = null;
	}

	void NetworkServiceConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
		=> Task.Run(SetConnectivity);

	void OnUserChanged(object? sender, EventArgs e)
	{
		using var _ = _Log.LogInOut();

		// Each user change while connected registers the device for push again.
		if (Connected)
			Task.Run(RegisterForPushNotificationsAsync);

		if (_WaitResume)
			Task.Run(RaiseOnUserInteractionAcquired);

		// Replays are not silent, so the events fire; each replay checks database initialization
		// again and may defer once more.
		if (_WaitPushAssign)
			Task.Run(() => RaiseClaimAssignedNotification(_PushAssignPayload));

		if (_WaitPushUpdate)
			Task.Run(() => RaiseClaimUpdatedNotification(_PushUpdatePayload));

		if (_WaitPushUnassign)
			Task.Run(() => RaiseClaimUnassignedNotification(_PushUnassignPayload));

		if (_WaitPushReject)
			Task.Run(() => RaiseClaimRejectedNotification(_PushRejectPayload));
	}

	/// <summary>
	/// A notification that launched the app takes priority; otherwise a recorded notification is
	/// returned only after the user has responded to it, and it is cleared when returned.
	/// </summary>
	public (NotificationType NotificationType, BasePayload BasePayload)? GetLastInteractedNotification(bool cleanLastNotification = false)
	{
		using var _ = _Log.LogInOut();

		var launchedNotification = _LaunchedNotificationChecker.CheckLaunchedFromNotification();
		// A notification that launched the app is parsed silently, so no claim event fires, and it
		// is returned even when another notification is recorded.
		if (launchedNotification != null)
		{
			RaiseNotificationReceived(launchedNotification.Value.NotificationType, launchedNotification.Value.Payload, true);

			// Clears the response flag, so an earlier response cannot return the same notification
			// a second time.
			_UserInteractedWithNotification = false;
			return _LastNotification;
		}

		if (_UserInteractedWithNotification && _LastNotification != null)
		{
			_UserInteractedWithNotification = false;
			// Copied before the field is cleared, so a second call returns null.
			var e = (_LastNotification.Value.NotificationType, _LastNotification.Value.BasePayload);
			_LastNotification = null;
			return e;
		}

		return null;
	}
}
