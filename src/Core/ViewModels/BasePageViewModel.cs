/*
 * Base view model for pages, covering session handling, logout and lifecycle bookkeeping. While a
 * page is visible it listens to the app's session-timeout event and the authentication service's
 * session-updated event, and it reports appear and disappear to AppService. Either event can lead
 * to Logout. Logout shows a loader and runs the page cleanup callback on the UI thread. It then
 * logs out, resets media and, optionally, biometric state, and goes to the login route. Generic
 * variants add typed Prepare hooks, and one carries a completion source that is canceled when the
 * view is finally destroyed.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.ViewModels
{
    public abstract class BasePageViewModel<TParameter, TResult> : BasePageViewModel
    {
        public abstract void Prepare(TParameter parameter);

        /// <summary>
        /// Awaitable by whoever opened the page. If it is still pending when the view is destroyed
        /// with viewFinishing true, it is canceled.
        /// </summary>
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // When the view is not finishing, the completion source is left pending so it can
            // still complete later.
            if (viewFinishing)
            {
                if (CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted)
                    CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class BasePageViewModel<TParameter> : BasePageViewModel
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class BasePageViewModel : BaseViewModel, IBasePageViewModel
    {
        protected readonly IMenuItemFactory _MenuItemFactory;

        private bool _IsBusy;
        public abstract string PageName { get; }

        /// <summary>
        /// Computed lazily from InitCanLogout on first read and cached in _canLogOut. Assigning a
        /// value replaces the cache, so InitCanLogout is then never consulted.
        /// </summary>
        protected virtual bool CanLogout { 
            get => _canLogOut ??= InitCanLogout();
            set => _canLogOut = value; 
        }

        public virtual string PageTitle => PageName;

        public bool IsBusy
        {
            get => _IsBusy;
            set => SetProperty(ref _IsBusy, value);
        }

        private bool _LoggedOut;
        private bool? _canLogOut;
        private readonly IAuthenticationService _AuthService;

        /// <summary>
        /// Only this class can read the callback, and Logout calls it on the UI thread before the
        /// authentication logout.
        /// </summary>
        public Action CleanupAction { private get; set; }
        /// <summary>
        /// Returns a new, empty collection on every read; subclasses override it to supply their
        /// items.
        /// </summary>
        public virtual ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>();

        protected BasePageViewModel()
        {
            _AuthService = ServiceProvider.GetService<IAuthenticationService>();
            _MenuItemFactory = ServiceProvider.GetService<IMenuItemFactory>();
        }

        protected virtual bool InitCanLogout()
        {
            return true;
        }

        protected virtual async Task Logout(IBiometricService biometricService = null, bool resetBio = true, bool timeout = false, [CallerMemberName] string memberName = null)
        {
            // The disposable returned by LogInOut lives until the method returns, including when
            // it exits early.
            using var _ = _Log.LogInOut();

            // Further calls return at once while _LoggedOut is set. OnUserSessionUpdated clears
            // the flag only when a session with credentials arrives.
            if(_LoggedOut)
                return;
            try
            {
                await DialogService.ShowLoadingAsync();
                _LoggedOut = true;
                SyncHelper.ClaimSyncAttemptAppearedEvent.Reset();
                // Awaited so page cleanup has finished on the UI thread before the authentication
                // logout starts.
                await MauiThreadDispatcher.DispatchAsync(() =>
                {
                    CleanupAction?.Invoke();
                });

                // Resolved when the caller passed none, so the biometric reset below can still
                // run.
                if( biometricService is null )
                    biometricService = ServiceProvider.GetService<IBiometricService>();

                await _AuthService?.LogoutAsync(timeout);

                var mediaService = ServiceProvider.GetService<IMediaService>();
                await mediaService?.ResetAsync();

                // Both event handlers pass resetBio false, so only direct callers that keep the
                // default true clear biometric state.
                if (resetBio && biometricService is not null)
                    await biometricService.ResetAsync();

                _Log.LogDebug($"Page: {PageName} w/ {resetBio} from {memberName}");
                await NavigationService.GoToAsync(Routes.Login, true);
            }
            finally
            {
                // The loader is hidden even if any logout or navigation step throws.
                await DialogService.HideLoadingAsync();
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Paired with the removals in ViewDisappearing so a hidden page doesn't react to
            // session events.
            AppService.SessionTimeoutOccured += OnSessionTimeoutOccured;
            _AuthService.UserSessionUpdated += OnUserSessionUpdated;
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // On appearing, the page's CanLogout is reported. ViewDisappeared always reports
            // false.
            AppService.UpdateUserActivity(Core.Enums.UserActivity.PageAppeared, CanLogout, PageName);
        }
        public override void ViewDisappearing()
        {
            _AuthService.UserSessionUpdated -= OnUserSessionUpdated;
            AppService.SessionTimeoutOccured -= OnSessionTimeoutOccured;
            base.ViewDisappearing();
        }

        public override void ViewDisappeared()
        {
            AppService.UpdateUserActivity(UserActivity.PageDisappeared, false, PageName);
            base.ViewDisappeared();
        }

        public override Task AlertException(string title = null, string message = null)
        {
            // The ?? operator binds looser than +, so the default title is PageName, a space and
            // the Failed resource text. A caller-supplied title is used as given.
            return base.AlertException(title??PageName + " " + AppResources.Failed, message);
        }

        protected void OnUserSessionUpdated(object sender, UserSessionEventArgs e)
        {
            // Dispatched to the UI thread without awaiting, so the event raiser is not blocked by
            // the logout.
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                using var _ = _Log.LogInOut(() => e?.ToString(), true);
                // Pages with CanLogout false ignore updates entirely, including the reset of
                // _LoggedOut below.
                if (!CanLogout) return;

                if (!_LoggedOut)
                {
                    // Logout happens when it is forced, when the session is null, or when the user
                    // or device status is not Active. It runs with resetBio false and timeout
                    // true.
                    if (e.ForceLogout || e.UserSession == null || e.UserSession.UserStatus != Core.Shared.Enums.UserStatus.Active
                        || e.UserSession.DeviceStatus != Core.Shared.Enums.DeviceStatus.Active)
                    {
                        _Log.LogDebug($"Page - {PageName}:" + 
                            $" User got bad status {e.UserSession?.UserStatus}|{e.UserSession?.DeviceStatus}. Logout");
                        await Logout(null, false, true);
                    }
                }

                // Runs after the check above. A session with credentials clears the flag so a
                // later logout can proceed again.
                if (e.UserSession?.HasCredentials ?? false)
                    _LoggedOut = false;
            });
        }

        private void OnSessionTimeoutOccured(object sender, EventArgs e)
        {
            // A session timeout always leads to logout with biometric state kept and the timeout
            // flag set.
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                using var _ = _Log.LogInOut(() => nameof(OnSessionTimeoutOccured), true);
                await Logout(null, false, true);
            });
        }
    }
}
