/*
 * Signs users in and out against an OAuth token endpoint using IdentityModel password and
 * refresh-token grants, and keeps one UserSession record per username in local storage. Online
 * login requests tokens, reads claims from the access token into a new session, saves it and hands
 * the tokens to the REST service. Offline login checks the stored password hash and lock state
 * instead. CurrentSession is the shared state: most operations rebuild a UserSession from it, save
 * it and make it current, and failed attempts update counters and cooldowns through LockHelper.
 * Saves with notify set, and deletions, raise UserSessionUpdated, while connectivity changes
 * install or remove the REST service's token refresh callback.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using IdentityModel.Client;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Analytics.Sentry;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DeviceInfo = Lightning.MAUI.Core.Shared.Models.DeviceInfo;

namespace Lightning.MAUI.Core.Services;

public class AuthService : IAuthenticationService
{
    /// <summary>
    /// Relative paths; each request joins them to _RestService.BaseUrl with a "/" between.
    /// </summary>
    private const string TOKEN_URL = "user/connect/token";
    private const string REVOKE_TOKEN_URL = "user/connect/revocation";
    /// <summary>
    /// offline_access is the OpenID Connect scope that asks the server for a refresh token, which
    /// RefreshTokenAsync and the biometric login path depend on.
    /// </summary>
    private const string SCOPE = "webApi-mobile openid offline_access";
    /// <summary>
    /// Parameter names sent with every token and revocation request; the token requests check both
    /// are present before sending.
    /// </summary>
    private const string DEVICE_ID = "deviceId";
    private const string BUILD_NUMBER = "buildNumber";
    /// <summary>
    /// Appended after a "|" by MakeUserSessionKey to form the per-user storage key of a saved
    /// session.
    /// </summary>
    private const string USER_SESSION_KEY_POSTFIX = "USER_SESSION_KEY_PREFIX";
    private const string LAST_USERNAME = "LAST_USERNAME";
    /// <summary>
    /// Storage key of the list of every username that has a saved session, kept in step by the
    /// CurrentSession setter and DeleteUserSession.
    /// </summary>
    private const string STORED_USERNAMES = "STORED_USERNAMES";
    /// <summary>
    /// Extra token request parameter carrying the stored count of failed login attempts.
    /// </summary>
    private const string ATTEMPTS_COUNT = "AttemptsCount";
    private readonly IRestService _RestService;
    private readonly IDatabaseWorker _DatabaseWorker;
    private readonly IAppInsightsService _AppInsightsService;
    private readonly ISentryService _sentryService;
    private readonly ILocalStorageService _StorageService;
    private readonly ISettingsService _SettingsService;
    private readonly IAppSettings _appSettings;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Resolved lazily through the AppService property, which also subscribes to its connectivity
    /// event.
    /// </summary>
    private IAppService _appService;
    /// <summary>
    /// Backing field; every write in this class goes through the CurrentSession setter so the
    /// username bookkeeping stays in step.
    /// </summary>
    private UserSession _CurrentSession;
    /// <summary>
    /// Built once in the constructor from the settings device id and app build number, then added
    /// to each token and revocation request.
    /// </summary>
    private readonly KeyValuePair<string, string> _DeviceId;
    private readonly KeyValuePair<string, string> _buildNumber;
    private readonly ILogger<AuthService> _Log;
    private readonly IDataHasher _DataHasher;

    protected IServiceProvider ServiceProvider;

    /// <summary>
    /// Runs the work on the thread pool so the event source is not blocked. When connected, it
    /// installs RefreshTokenAsync as the REST service's refresh callback, then lets
    /// ConnectionAppearedAsync refresh a stale token; any exception there raises a forced-logout
    /// event. When disconnected, it removes the callback so no refresh is tried offline.
    /// </summary>
    private void ConnectivityChanged(object sender, EventArgs e)
    {
        _ = Task.Run(async () =>
        {
            using var _ = _Log.LogInOut();
            if (AppService.Connected)
            {
                _RestService.SessionRefresh = RefreshTokenAsync;
                try
                {
                    await ConnectionAppearedAsync();
                }
                catch
                {
                    RaiseUserSessionUpdated(connected: true, forceLogout: true);
                }
            }
            else
            {
                _RestService.SessionRefresh = null;
            }
        });
    }

    /// <summary>
    /// The handler is attached the first time this property is read, so connectivity changes are
    /// only seen once something in this class has used AppService.
    /// </summary>
    private IAppService AppService
    {
        get
        {
            if (_appService == null)
            {
                _appService = ServiceProvider.GetService<IAppService>();
                _appService.ConnectivityChanged += ConnectivityChanged;
            }
            return _appService;
        }
    }

    public event EventHandler<UserSessionEventArgs> UserSessionUpdated;

    #region Properties
    public string LastUsername
    {
        // The third argument is passed as true on every storage call in this class, for reads and
        // writes alike.
        get => _StorageService.Get<string>(LAST_USERNAME, true);
        // The result of Put is discarded, so a failed write goes unnoticed here.
        private set => _ = _StorageService.Put(LAST_USERNAME, value, true);
    }

    protected IList<string> StoredUsernames
    {
        // Returns a fresh empty list when nothing is stored; callers change the list and must Put
        // it back for the change to persist.
        get => _StorageService.Get<IList<string>>(STORED_USERNAMES, true) ?? new List<string>();
    }

    /// <summary>
    /// True whenever a session is loaded, which also holds after offline login or
    /// TryInitUserSession, so it does not mean a valid access token is held.
    /// </summary>
    public bool IsAuthenticated => CurrentSession != null;

    protected UserSession CurrentSession
    {
        get => _CurrentSession;
        private set
        {
            using var _ = _Log.LogInOut(() => CurrentSession?.ToString(), true);
            // A value is stored only when it differs by reference and by its ToString text.
            // Setting null over a session passes, since null?.ToString() gives null and
            // Equals(null) is false; setting null over null, or a new object whose text matches,
            // changes nothing.
            if (_CurrentSession != value && _CurrentSession?.ToString()?.Equals(value?.ToString()) != true)
            {
                _CurrentSession = value;
                if (_CurrentSession != null)
                {
                    // Each non-null session makes its user the last username, which
                    // TryInitUserSession and the other lookups fall back to when given null.
                    LastUsername = _CurrentSession?.Username;
                    var storedUsernames = StoredUsernames;
                    // Adds the username only once, so the stored list holds no duplicates from
                    // this path.
                    if (!storedUsernames.Contains(_CurrentSession.Username))
                    {
                        storedUsernames.Add(_CurrentSession.Username);
                        _StorageService.Put(STORED_USERNAMES, storedUsernames, true);
                    }
                }
            }
        }
    }

    public DeviceInfo DeviceInfo { get; set; }

    /// <summary>
    /// Set by SaveUserSession from the access token's IdleTime claim and copied to AppService.
    /// </summary>
    public TimeSpan IdleTime { get; private set; }

    /// <summary>
    /// False when no session is loaded.
    /// </summary>
    public bool IsMainDevice => CurrentSession?.IsMainDevice ?? false;
    #endregion

    /// <summary>
    /// All dependencies except the HTTP client factory are resolved from the provider; the device
    /// id and build number are read once here and reused for the service's lifetime.
    /// </summary>
    public AuthService(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory)
    {
        ServiceProvider = serviceProvider;
        _Log = ServiceProvider.GetService<ILogger<AuthService>>();
        _DataHasher = ServiceProvider.GetService<IDataHasher>();
        _RestService = ServiceProvider.GetService<IRestService>();
        _DatabaseWorker = ServiceProvider.GetService<IDatabaseWorker>();
        _AppInsightsService = ServiceProvider.GetService<IAppInsightsService>();
        _sentryService = ServiceProvider.GetService<ISentryService>();
        _StorageService = ServiceProvider.GetService<ILocalStorageService>();
        _SettingsService = ServiceProvider.GetService<ISettingsService>();
        _appSettings = ServiceProvider.GetService<IAppSettings>();
        _httpClientFactory = httpClientFactory;
        _DeviceId = new KeyValuePair<string, string>(DEVICE_ID, _SettingsService.GetDeviceId());
        _buildNumber = new KeyValuePair<string, string>(BUILD_NUMBER, _appSettings.BuildNumber.ToString());
    }

    
    /// <summary>
    /// Detaches the connectivity handler when the service is finalized.
    /// </summary>
    ~AuthService()
    {
        AppService.ConnectivityChanged -= ConnectivityChanged;
    }

    #region Public methods
    /// <summary>
    /// The biometric path reuses the stored refresh token instead of a password, and the stored
    /// hash replaces the password argument. Otherwise it sends a password grant with device id,
    /// build number and local lock states. Either way the token response is saved as the current
    /// session, tokens go to the REST service, the user's database is opened and an event is
    /// raised. Any exception deletes the session and returns Error.
    /// </summary>
    public async Task<ServiceResult<(UserStatus, DeviceStatus)>> LoginAsync(string username, string password, bool isBiometricLogin)
    {
        using var _ = _Log.LogInOut();
        using var client = _httpClientFactory.CreateClient();
        PasswordTokenRequest request = null;
        try
        {
            TokenResponse response;
            // TryInitUserSession also loads the stored session into CurrentSession, which the
            // refresh call reads just below.
            if (isBiometricLogin && TryInitUserSession(username, out var _))
            {
                response = await GetRefreshTokenRequestResponseAsync(CurrentSession.RefreshToken);
                // From here password holds the stored hash, which SaveUserSession is told not to
                // hash again.
                password = CurrentSession.PasswordHash;
            }
            else
            {
                request = new()
                {
                    Address = $"{_RestService.BaseUrl}/{TOKEN_URL}",
                    ClientId = _appSettings.LightningClientId,
                    ClientSecret = _appSettings.LightningClientSecret,
                    Scope = SCOPE,
                    UserName = username,
                    Password = password,
                };
                request.Parameters.Add(_DeviceId);
                request.Parameters.Add(_buildNumber);

                // Lets the server see locally known lock states and the failed attempt count for
                // this username, if a session for it is stored.
                AddStatusesToRequest(request);
                // A missing device id or build number throws, which the catch below turns into an
                // Error result with the session deleted.
                if (request.Parameters?[DEVICE_ID] == null || request.Parameters?[BUILD_NUMBER] == null)
                    throw new MissingMemberException();
                response = await client.RequestPasswordTokenAsync(request);
            }
            // The fifth argument tells SaveUserSession whether the password is already a hash. It
            // is false for an error response, which also stores nothing.
            var saved = SaveUserSession(username, password, response, false, isBiometricLogin);
            if (!saved)
            {
                // Clears the REST tokens and removes the current user's stored record before
                // returning the server's error description.
                DeleteUserSession();
                return new ServiceResult<(UserStatus, DeviceStatus)>
                {
                    Status = ServiceResultStatus.Failure,
                    Message = response.ErrorDescription
                };

            }

            // Sync updates
            _RestService.ResetTokens(response.AccessToken, response.RefreshToken, CurrentSession.ExpiresAt);

            _RestService.SessionRefresh = response.IsError ? null : RefreshTokenAsync;

            // Uses the alias taken from the token, or from the stored session, as the telemetry
            // user id.
            _AppInsightsService.SetUserId(CurrentSession.Alias);

            if (!response.IsError)
            {
                if (!string.IsNullOrEmpty(CurrentSession.Alias))
                {
                    // Opens the per-user database named by the lowercased alias, then clears
                    // cached inspection data; the null-conditional calls skip services that are
                    // not registered.
                    await _DatabaseWorker.InitializeAsync(CurrentSession.Alias.ToLower()).ConfigureAwait(false);
                    ServiceProvider.GetService<IInspectionService>()?.Cleanup();
                    ServiceProvider.GetService<IInspectionDataManagerService>()?.Cleanup();
                }
            }
            else
            {
                if (!ValidateUserSessionLockStateForUser(username, response))
                {
                    RaiseUserSessionUpdated(connected: true, fromLogin: true);
                    var result = new UserSession(CurrentSession);
                    DeleteUserSession();
                    return new ServiceResult<(UserStatus, DeviceStatus)>((result.UserStatus, result.DeviceStatus))
                    {
                        Status = ServiceResultStatus.Failure
                    };
                }
            }

            // Tells listeners the login came online, after the database is ready.
            RaiseUserSessionUpdated(connected: true, fromLogin: true);

            // Turned on after each successful login; LogoutAsync turns it off again.
            AppService.IsRaiseNotification = true;
            return new ServiceResult<(UserStatus, DeviceStatus)>((CurrentSession.UserStatus, CurrentSession.DeviceStatus));
        }
        catch (Exception ex)
        {
            var message = "LoginAsync exception: " + ex.Message;
            _AppInsightsService.RecordException(ex, message);
            _sentryService.RecordException(ex, message);
            DeleteUserSession();
            return new ServiceResult<(UserStatus, DeviceStatus)>
            {
                Status = ServiceResultStatus.Error
            };
        }
        finally
        {
            // request stays null on the biometric path, hence the null-conditional dispose.
            request?.Dispose();
        }
    }

    /// <summary>
    /// Signs in without any network call. It loads the stored session, checks the password hash, or
    /// for biometrics only that a refresh token is stored, then checks lock state. On success it
    /// opens the user's database and returns Offline; on failure it clears CurrentSession and
    /// returns Failure.
    /// </summary>
    public async Task<ServiceResult<(UserStatus, DeviceStatus)>> LoginOfflineAsync(string username, string password, bool isBiometricLogin)
    {
        using var _ = _Log.LogInOut();
        try
        {
            // A password login drops any tokens the REST service still holds, so requests made
            // offline carry none; biometric login keeps them.
            if (!isBiometricLogin && !string.IsNullOrEmpty(_RestService.AuthToken))
                _RestService.ResetTokens(null, null, 0);
            // No automatic token refresh while signed in offline.
            _RestService.SessionRefresh = null;
            var isTryInitUserSession = TryInitUserSession(username, out var _);
            // ValidateCurrentPassword compares against the session TryInitUserSession has just
            // loaded, so the order of these two calls matters.
            var passwordIsValid = (isBiometricLogin && !string.IsNullOrWhiteSpace(CurrentSession?.RefreshToken)) || ValidateCurrentPassword(password);
            // This check may save the session with a higher failure count, a cooldown or a
            // RenewAuthCode device status, and it returns false when no session was loaded.
            var isUserSessionValid = ValidateUserSessionOffline(CurrentSession, passwordIsValid);
            if (!isTryInitUserSession || !passwordIsValid || !isUserSessionValid) // some offline or local login validation was failed
            {
                // The statuses are copied before CurrentSession is cleared, so the caller still
                // learns why the user was refused.
                var result = new UserSession(CurrentSession);
                CurrentSession = null;

                // A lock-state refusal returns the statuses with no message; a bad password or
                // missing session returns the generic offline failure text.
                if (!isUserSessionValid)
                    return new ServiceResult<(UserStatus, DeviceStatus)>((result.UserStatus, result.DeviceStatus))
                    {
                        Status = ServiceResultStatus.Failure
                    };

                return new ServiceResult<(UserStatus, DeviceStatus)>
                {
                    Status = ServiceResultStatus.Failure,
                    Message = AppResources.LoginOfflineAuthFailed
                };
            }
            // Reads CurrentSession after validation, which may have replaced it with a session
            // marked RenewAuthCode; that status is returned to the caller.
            await _DatabaseWorker.InitializeAsync(CurrentSession.Alias.ToLower()).ConfigureAwait(false);

            RaiseUserSessionUpdated(connected: false);
            return new ServiceResult<(UserStatus, DeviceStatus)>((CurrentSession.UserStatus, CurrentSession.DeviceStatus))
            {
                Status = ServiceResultStatus.Offline
            };
        }
        catch (Exception ex)
        {
            _AppInsightsService.RecordException(ex, "LoginOfflineAsync exception: " + ex.Message);
            DeleteUserSession();
            return new ServiceResult<(UserStatus, DeviceStatus)>
            {
                Status = ServiceResultStatus.Error
            };
        }
    }
    

    /// <summary>
    /// Revokes the current access token when online and a token is held, then drops the refresh
    /// callback and the session. With timeout set, only the in-memory session is cleared and the
    /// stored record survives, so the user can sign back in from it; otherwise the stored record
    /// and its username are removed.
    /// </summary>
    public async Task<ServiceResult> LogoutAsync(bool timeout = false)
    {
        using var _ = _Log.LogInOut(() => $"Timeout: {timeout}");
        using var client = _httpClientFactory.CreateClient();
        TokenRevocationRequest request = null;
        try
        {
            var revokeResponse = new TokenRevocationResponse();
            // Offline, or with no token, revocation is skipped and the default response object is
            // checked instead.
            if (AppService.Connected && !string.IsNullOrEmpty(_RestService.AuthToken))
            {
                request = new()
                {
                    Address = $"{_RestService.BaseUrl}/{REVOKE_TOKEN_URL}",
                    ClientId = _appSettings.LightningClientId,
                    ClientSecret = _appSettings.LightningClientSecret,
                    Token = _RestService.AuthToken
                };
                request.Parameters.Add(_DeviceId);
                request.Parameters.Add(_buildNumber);

                revokeResponse = await client.RevokeTokenAsync(request);
            }
            _RestService.SessionRefresh = null;
            if (timeout)
                CurrentSession = null;
            else
                DeleteUserSession();

            // The local session is already gone even when revocation failed; in that case the
            // logout event below is not raised and IsRaiseNotification keeps its value.
            if (revokeResponse.IsError)
                return new ServiceResult
                {
                    Status = ServiceResultStatus.Error,
                    Message = revokeResponse.Error
                };

            RaiseUserSessionUpdated();

            AppService.IsRaiseNotification = false;
            return new ServiceResult();
        }
        catch (Exception ex)
        {
            _AppInsightsService.RecordException(ex, "LogoutAsync error: " + ex.Message);
            return new ServiceResult
            {
                Status = ServiceResultStatus.Error
            };
        }
        finally
        {
            request?.Dispose();
        }
    }

    /// <summary>
    /// Needs a loaded session and a registered IUserService; anything else, or a non-success call,
    /// gives Failure.
    /// </summary>
    public async Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsTextAsync()
    {
        if (CurrentSession is not null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.GetTermsAndConditionsTextAsync();
            if (serviceResult.Status == ServiceResultStatus.Success)
                return new ServiceResult<TermsAndConditions>(serviceResult.Payload);
        }
        return new ServiceResult<TermsAndConditions>
        {
            Status = ServiceResultStatus.Failure
        };
    }

    /// <summary>
    /// On server success the session is rebuilt with UserStatus Active, every other field kept,
    /// then saved as current with an event.
    /// </summary>
    public async Task<ServiceResult<(UserStatus, DeviceStatus)>> AcceptTermsAndConditionsAsync()
    {
        if (CurrentSession != null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.TermsAndConditionsAsync(true);
            if (serviceResult.Status == ServiceResultStatus.Success)
            {
                var newUserSession = new UserSession(CurrentSession.Username, CurrentSession.PasswordHash, CurrentSession.ExpiresAt, CurrentSession.Alias,
                    UserStatus.Active, CurrentSession.DeviceStatus, CurrentSession.RefreshToken, CurrentSession.LoginCounter,
                    CurrentSession.CooldownEndDate, CurrentSession.SoftLockDate, CurrentSession.LastActivityDate, CurrentSession.ValidationCodeEnteredDate,
                    CurrentSession.IsMainDevice);
                var saved = SaveUserSession(newUserSession, true, true);
                if (saved)
                    return new ServiceResult<(UserStatus, DeviceStatus)>((CurrentSession.UserStatus, CurrentSession.DeviceStatus));
            }
        }
        return new ServiceResult<(UserStatus, DeviceStatus)>
        {
            Status = ServiceResultStatus.Failure
        };
    }

    /// <summary>
    /// Declining keeps the user in AcceptTermsAndConditions, which both lock validators pass
    /// through without counting attempts.
    /// </summary>
    public async Task<ServiceResult<(UserStatus, DeviceStatus)>> DeclineTermsAndConditionsAsync()
    {
        if (CurrentSession != null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.TermsAndConditionsAsync(false);
            if (serviceResult.Status == ServiceResultStatus.Success)
            {
                var newUserSession = new UserSession(CurrentSession.Username, CurrentSession.PasswordHash, CurrentSession.ExpiresAt, CurrentSession.Alias,
                    UserStatus.AcceptTermsAndConditions, CurrentSession.DeviceStatus, CurrentSession.RefreshToken, CurrentSession.LoginCounter,
                    CurrentSession.CooldownEndDate, CurrentSession.SoftLockDate, CurrentSession.LastActivityDate, CurrentSession.ValidationCodeEnteredDate,
                    CurrentSession.IsMainDevice);
                var saved = SaveUserSession(newUserSession, true, true);
                if (saved)
                    return new ServiceResult<(UserStatus, DeviceStatus)>((CurrentSession.UserStatus, CurrentSession.DeviceStatus));
            }
        }
        return new ServiceResult<(UserStatus, DeviceStatus)>
        {
            Status = ServiceResultStatus.Failure
        };
    }

    /// <summary>
    /// Sends the code with this device's id. On success the device becomes Active and
    /// ValidationCodeEnteredDate is stamped with the current UTC Unix seconds, which
    /// IsShouldEnterValidationCode later reads during offline login.
    /// </summary>
    public async Task<ServiceResult<(UserStatus, DeviceStatus)>> SendAuthCodeAsync(string code)
    {
        var errorMessage = AppResources.AuthCodeInvalid;
        if (CurrentSession != null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.SendAuthCodeAsync(code, _SettingsService.GetDeviceId());
            if (serviceResult.Status == ServiceResultStatus.Success)
            {
                var newUserSession = new UserSession(CurrentSession.Username, CurrentSession.PasswordHash, CurrentSession.ExpiresAt, CurrentSession.Alias,
                    CurrentSession.UserStatus, DeviceStatus.Active, CurrentSession.RefreshToken, CurrentSession.LoginCounter,
                    CurrentSession.CooldownEndDate, CurrentSession.SoftLockDate, CurrentSession.LastActivityDate, DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    CurrentSession.IsMainDevice);
                var saved = SaveUserSession(newUserSession, true, true);
                if (saved)
                    return new ServiceResult<(UserStatus, DeviceStatus)>((CurrentSession.UserStatus, CurrentSession.DeviceStatus));
            }
            // Reached when the server refused the code or the session could not be saved; a server
            // message replaces the default text when one is present.
            errorMessage = !string.IsNullOrWhiteSpace(serviceResult.Message) ? serviceResult.Message : errorMessage;
        }
        return new ServiceResult<(UserStatus, DeviceStatus)>
        {
            Status = ServiceResultStatus.Failure,
            Message = errorMessage
        };
    }

    /// <summary>
    /// The returned message is always the default resource text, whatever the server answered.
    /// </summary>
    public async Task<ServiceResult> RequestAuthCodeAsync()
    {
        var errorMessage = AppResources.AuthCodeRequestFailed;
        if (CurrentSession != null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.RequestAuthCodeAsync();
            if (serviceResult.Status == ServiceResultStatus.Success)
                return new ServiceResult
                {
                    Status = ServiceResultStatus.Success
                };
        }
        return new ServiceResult
        {
            Status = ServiceResultStatus.Failure,
            Message = errorMessage
        };
    }

    /// <summary>
    /// After the server accepts the change, the new password is hashed and stored as base64, so
    /// later offline logins accept the new password; UserStatus is set back to Active.
    /// </summary>
    public async Task<ServiceResult> UpdatePasswordAsync(string currentPassword, string newPassword)
    {
        if (CurrentSession != null && ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.UpdatePasswordAsync(currentPassword, newPassword);
            if (serviceResult.Status == ServiceResultStatus.Success)
            {
                var newPasswordHash = Convert.ToBase64String(_DataHasher.GetHashForInput(newPassword));
                var newUserSession = new UserSession(CurrentSession.Username, newPasswordHash, CurrentSession.ExpiresAt, CurrentSession.Alias,
                    UserStatus.Active, CurrentSession.DeviceStatus, CurrentSession.RefreshToken, CurrentSession.LoginCounter, 
                    CurrentSession.CooldownEndDate, CurrentSession.SoftLockDate, CurrentSession.LastActivityDate, CurrentSession.ValidationCodeEnteredDate,
                    CurrentSession.IsMainDevice);
                var saved = SaveUserSession(newUserSession, true, true);
                if (saved)
                    return new ServiceResult() { Status = ServiceResultStatus.Success };
            }
            else
                return new ServiceResult<(UserStatus, DeviceStatus)>
                {
                    Status = ServiceResultStatus.Failure,
                    Message = serviceResult.Message
                };
        }
        return new ServiceResult<(UserStatus, DeviceStatus)>
        {
            Status = ServiceResultStatus.Failure,
            Message = AppResources.UnknownErrorMessage
        };
    }

    /// <summary>
    /// Runs without a loaded session. When the server confirms the reset, the matching stored
    /// session has its password hash, expiry and refresh token wiped and its status set to
    /// ForgotPassword, so neither offline login nor the biometric path can use it.
    /// </summary>
    public async Task<ServiceResult<bool>> ForgotPasswordAsync(string email)
    {
        if (ServiceProvider.GetService<IUserService>() is IUserService userService)
        {
            var serviceResult = await userService.ForgotPasswordAsync(email);
            if (serviceResult.Status == ServiceResultStatus.Success && serviceResult.Payload)
            {
                UserSession userSession = null;
                // The current user is matched case-insensitively, while the stored username list
                // uses its own Contains, which for a list of strings compares exactly.
                if (CurrentSession != null && email.Equals(CurrentSession.Username, StringComparison.InvariantCultureIgnoreCase))
                {
                    userSession = CurrentSession;
                }
                else
                {
                    var usernames = StoredUsernames;
                    if (usernames.Contains(email))
                        userSession = GetUserSeesion(email);
                }
                if (userSession != null)
                {
                    userSession = new UserSession(userSession.Username, string.Empty, 0, userSession.Alias,
                        UserStatus.ForgotPassword, userSession.DeviceStatus, string.Empty, userSession.LoginCounter,
                        userSession.CooldownEndDate, userSession.SoftLockDate, userSession.LastActivityDate, userSession.ValidationCodeEnteredDate,
                        userSession.IsMainDevice);
                    // Saved without an event and without replacing CurrentSession, so a loaded
                    // session object keeps its old values in memory.
                    var saved = SaveUserSession(userSession, notify: false, updateCurrent: false);
                    return new ServiceResult<bool>(saved);
                }
            }
            // Returns the server result unchanged, including a successful call whose payload is
            // false.
            return serviceResult;
        }
        return new ServiceResult<bool>
        {
            Status = ServiceResultStatus.Failure
        };
    }

    /// <summary>
    /// A null username falls back to LastUsername. CurrentSession is replaced by what is stored, or
    /// cleared when nothing is, and password receives the stored hash rather than a plain password.
    /// </summary>
    public bool TryInitUserSession(string username, out string password)
    {
        using var _ = _Log.LogInOut(() => $"CurrentSession: {CurrentSession}", true);
        username ??= LastUsername;
        CurrentSession = GetUserSeesion(username);
        password = CurrentSession?.PasswordHash;
        return CurrentSession != null;
    }

    public bool TryGetUserStatus(string username, out UserStatus userStatus, out DeviceStatus deviceStatus)
    {
        username ??= LastUsername;
        var userSession = GetUserSeesion(username);
        // Missing sessions report both statuses as the enum value 0.
        userStatus = userSession?.UserStatus ?? 0;
        deviceStatus = userSession?.DeviceStatus ?? 0;
        return userSession != null;
    }

    /// <summary>
    /// Reads lock parameters for a user without touching CurrentSession; every value is 0 when no
    /// session is stored.
    /// </summary>
    public bool TryGetLockParamsForUser(string username, out int tryCounter, out long cooldownEndDate, out long lockDate, out long activeDate)
    {
        username ??= LastUsername;
        var userSession = GetUserSeesion(username);
        tryCounter = userSession?.LoginCounter ?? 0;
        cooldownEndDate = userSession?.CooldownEndDate ?? 0;
        lockDate = userSession?.SoftLockDate ?? 0;
        activeDate = userSession?.LastActivityDate ?? 0;
        return userSession != null;
    }

    /// <summary>
    /// Unlike the other lookups, a null username is not replaced by LastUsername.
    /// </summary>
    public bool TryGetValidationCodeDate(string username, out long validationCodeDate)
    {
        var userSession = GetUserSeesion(username);
        validationCodeDate = userSession?.ValidationCodeEnteredDate ?? 0;
        return userSession != null;
    }

    public bool ValidateCurrentPassword(string password)
    {
        if (CurrentSession == null)
        {
            _Log.LogError($"{nameof(ValidateCurrentPassword)}: CurrentSession is null.");
            return false;
        }
        // Hashes the input with IDataHasher and compares it to the stored base64 hash.
        return _DataHasher.IsInputMatchForHashedValue(password, CurrentSession.PasswordHash);
    }

    /// <summary>
    /// Applies inactivity locks to a stored session: the user is soft locked when LockHelper finds
    /// the last activity too old, and the device is hard locked when the soft lock date is old
    /// enough. The session is saved, made current and announced only when a status actually
    /// changed; softLockDate changes only together with the user status, so this check covers it.
    /// </summary>
    public void UpdateLockStateForUser(string username)
    {
        username ??= LastUsername;
        var userSession = GetUserSeesion(username);
        if (userSession == null)
            return;
        var lastActivityDate = userSession.LastActivityDate;
        var userStatus = userSession.UserStatus;
        var deviceStatus = userSession.DeviceStatus;
        var softLockDate = userSession.SoftLockDate;
        if (userStatus != UserStatus.SoftLocked && LockHelper.IsShouldSetSoftLock(lastActivityDate))
        {
            userStatus = UserStatus.SoftLocked;
            softLockDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        if (userStatus == UserStatus.SoftLocked && LockHelper.IsShouldSetHardLock(softLockDate))
        {
            deviceStatus = DeviceStatus.HardLocked;
        }
        if (userSession.UserStatus != userStatus || userSession.DeviceStatus != deviceStatus)
        {
            var newUserSession = new UserSession(userSession.Username, userSession.PasswordHash, userSession.ExpiresAt, userSession.Alias,
                userStatus, deviceStatus, userSession.RefreshToken, userSession.LoginCounter, userSession.CooldownEndDate, softLockDate,
                userSession.LastActivityDate, userSession.ValidationCodeEnteredDate, userSession.IsMainDevice);
            _ = SaveUserSession(newUserSession, true, true);
        }
    }

    /// <summary>
    /// Starts destroying the user's database without awaiting it; the stored session record itself
    /// is kept.
    /// </summary>
    public void WipeDataForUser(string username)
    {
        if (string.IsNullOrEmpty(username))
            return;
        var userSession = GetUserSeesion(username);
        if (string.IsNullOrEmpty(userSession?.Alias))
            return;
        _ = _DatabaseWorker.DestroyAsync(userSession.Alias.ToLower());
    }

    /// <summary>
    /// Marks this device as main on the current session and saves it without an event. A later
    /// token save keeps the flag only while the IsMainDevice claim is also true.
    /// </summary>
    public bool MakeDeviceMain()
    {
        if (CurrentSession == null)
            return false;
        var newUserSession = new UserSession(CurrentSession.Username, CurrentSession.PasswordHash, CurrentSession.ExpiresAt, CurrentSession.Alias,
            CurrentSession.UserStatus, CurrentSession.DeviceStatus, CurrentSession.RefreshToken, CurrentSession.LoginCounter,
            CurrentSession.CooldownEndDate, CurrentSession.SoftLockDate, CurrentSession.LastActivityDate, CurrentSession.ValidationCodeEnteredDate,
            true);
        return SaveUserSession(newUserSession, false, true);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Refreshes only when the REST service reports a refresh is due and a session is loaded; a
    /// failed refresh logs out, and since the device is online that logout also tries revocation.
    /// </summary>
    private async Task ConnectionAppearedAsync()
    {
        using var _ = _Log.LogInOut();
        if (_RestService.ShouldRefreshToken && IsAuthenticated)
        {
            var refreshed = await _RestService.TokenRefresh(true);
            if (!refreshed)
                await LogoutAsync();
        }
    }

    /// <summary>
    /// Installed as the REST service's SessionRefresh callback. A response that is an error or
    /// lacks either token raises a forced-logout event and returns Failure. Otherwise the session
    /// is rebuilt from the new tokens and saved with an event, and the tokens plus the new expiry
    /// are returned for the REST service to use.
    /// </summary>
    private async Task<ServiceResult<(string, string, long)>> RefreshTokenAsync(string refreshToken)
    {
        _Log.LogInformation("RefreshTokenAsync.");
        try
        {
            var response = await GetRefreshTokenRequestResponseAsync(refreshToken);
            _Log.LogDebug($"{CurrentSession}|{response}");
            if (response.IsError || response.AccessToken == null || response.RefreshToken == null)
            {
                RaiseUserSessionUpdated(connected: true, forceLogout: true);
                return new ServiceResult<(string, string, long)>
                {
                    Status = ServiceResultStatus.Failure,
                    Message = response.ErrorDescription
                };
            }
            if (!RefreshUserSession(response))
                return new ServiceResult<(string, string, long)>
                {
                    Status = ServiceResultStatus.Failure
                };
            // Expiry is read back from the session RefreshUserSession has just saved; 0 if no
            // session is current.
            return new ServiceResult<(string, string, long)>((response.AccessToken, response.RefreshToken, CurrentSession?.ExpiresAt ?? 0));
        }
        catch (Exception ex)
        {
            _AppInsightsService.RecordException(ex, "RefreshTokenAsync exception: " + ex.Message);
            return new ServiceResult<(string, string, long)>
            {
                Status = ServiceResultStatus.Error,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Builds a refresh-token grant with the same client credentials, scope, device id and build
    /// number as the password grant, and disposes the request afterwards even when sending throws.
    /// </summary>
    private async Task<TokenResponse> GetRefreshTokenRequestResponseAsync(string refreshToken)
    {
        using var _ = _Log.LogInOut();
        using var client = _httpClientFactory.CreateClient();
        RefreshTokenRequest request = null;
        try
        {
            request = new()
            {
                Address = $"{_RestService.BaseUrl}/{TOKEN_URL}",
                ClientId = _appSettings.LightningClientId,
                ClientSecret = _appSettings.LightningClientSecret,
                Scope = SCOPE,
                RefreshToken = refreshToken,
            };
            request.Parameters.Add(_DeviceId);
            request.Parameters.Add(_buildNumber);

            if (request.Parameters?[DEVICE_ID] == null || request.Parameters?[BUILD_NUMBER] == null)
                throw new MissingMemberException();
            return await client.RequestRefreshTokenAsync(request);
        }
        finally
        {
            request?.Dispose();
        }
    }

    /// <summary>
    /// Adds nothing for an unknown username. Statuses go as their integer values in text; a stored
    /// attempt count of 3, for example, is sent as "3".
    /// </summary>
    private void AddStatusesToRequest(PasswordTokenRequest request)
    {
        var userSession = GetUserSeesion(request.UserName);
        if (userSession == null)
            return;
        if (userSession.UserStatus is UserStatus.Locked or UserStatus.SoftLocked or UserStatus.Deactivated or UserStatus.HardLocked)
            request.Parameters.Add("UserStatus", Convert.ToInt32(userSession.UserStatus).ToString(), ParameterReplaceBehavior.None);
        if (userSession.DeviceStatus is DeviceStatus.SoftLocked or DeviceStatus.HardLocked)
            request.Parameters.Add("DeviceStatus", Convert.ToInt32(userSession.DeviceStatus).ToString(), ParameterReplaceBehavior.None);
        if (userSession.LoginCounter > 0)
            request.Parameters.Add(ATTEMPTS_COUNT, userSession.LoginCounter.ToString(), ParameterReplaceBehavior.None);
    }

    /// <summary>
    /// Reuses the stored username and hash, marked as already hashed, so only the token-derived
    /// fields change.
    /// </summary>
    private bool RefreshUserSession(TokenResponse tokenResponse, bool notify = true)
    {
        if (CurrentSession == null)
            return false;
        return SaveUserSession(CurrentSession.Username, CurrentSession.PasswordHash, tokenResponse, notify, true);
    }

    /// <summary>
    /// Builds a fresh session from a token response, with statuses, alias, idle time and
    /// main-device flag taken from access token claims, failure counters reset and last activity
    /// set to now, then saves it as current. It returns false for an error response.
    /// </summary>
    private bool SaveUserSession(string username, string password, TokenResponse tokenResponse, bool notify = true,
        bool passwordIsHashed = false)
    {
        // Hashes plain passwords with IDataHasher and stores the result as base64; already-hashed
        // values pass through.
        var pwd_hash = passwordIsHashed ? password : Convert.ToBase64String(_DataHasher.GetHashForInput(password));
        UserSession userSession;
        // Signing in as another user deletes the previous current user's stored record and tokens
        // first; this runs before the error check below, so an error response still causes that
        // deletion.
        if (CurrentSession?.Username == username)
            userSession = CurrentSession;
        else
        {
            userSession = GetUserSeesion(username);
            DeleteUserSession();
        }
        // Expiry is absolute Unix seconds: at time T with ExpiresIn 3600 it becomes T + 3600.
        var expiresAt = DateTimeOffset.Now.ToUnixTimeSeconds() + tokenResponse.ExpiresIn;
        var alias = userSession?.Alias;
        // Both statuses stay Unknown unless their claims are present and parse.
        var userStatus = UserStatus.Unknown;
        var deviceStatus = DeviceStatus.Unknown;
        var lastActivityDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var validationCodeEnteredDate = userSession?.ValidationCodeEnteredDate ?? 0;
        var isMainDevice = userSession?.IsMainDevice ?? false;

        if (tokenResponse.IsError)
            return false;

        // A missing Alias claim keeps the alias from the stored session, which may be null.
        if (TokenHelper.TryGetClaim(tokenResponse.AccessToken, "Alias", out Claim aliasClaim))
            alias = aliasClaim.Value;

        if (TokenHelper.TryGetClaim(tokenResponse.AccessToken, "UserStatus", out Claim userStatusClaim))
            Enum.TryParse(userStatusClaim.Value, true, out userStatus);

        if (TokenHelper.TryGetClaim(tokenResponse.AccessToken, "DeviceStatus", out Claim deviceStatusClaim))
            Enum.TryParse(deviceStatusClaim.Value, true, out deviceStatus);

        // The flag ends up true only when the stored value was true and the claim parses as true.
        // A stored true with claim "false", or a stored false with claim "true", both give false,
        // as does a missing claim.
        if (TokenHelper.TryGetClaim(tokenResponse.AccessToken, "IsMainDevice", out Claim isMainDeviceClaim)
          && bool.TryParse(isMainDeviceClaim.Value, out bool isMainDeviceValue))
            isMainDevice &= isMainDeviceValue;
        else
            isMainDevice = false;

        // The claim is read as whole minutes and its sign dropped, so "-15" and "15" both give 15
        // minutes; a missing or non-numeric claim uses the default.
        if (TokenHelper.TryGetClaim(tokenResponse.AccessToken, "IdleTime", out Claim idleTimeClaim)
           && int.TryParse(idleTimeClaim.Value, out int idleTimeValue))
            IdleTime = TimeSpan.FromMinutes(Math.Abs(idleTimeValue));
        else
            IdleTime = TimeSpan.FromMinutes(AppConstants.DEFAULT_IDLE_MINUTES);

        AppService.IdleTime = IdleTime;
        // A successful token clears the failed-attempt count, the cooldown and the soft lock date.
        int loginCounter = 0;
        long cooldownEndDate = 0;
        long softLockDate = 0;
        var usersession = new UserSession(username, pwd_hash, expiresAt, alias, userStatus, deviceStatus,
            tokenResponse.RefreshToken, loginCounter, cooldownEndDate, softLockDate, lastActivityDate,
            validationCodeEnteredDate, isMainDevice);
        return SaveUserSession(usersession, notify);
    }

    /// <summary>
    /// Writes the session under its per-user key. Only when storage reports success does it become
    /// current (if requested) and raise the event (if requested); the storage result is returned
    /// either way.
    /// </summary>
    private bool SaveUserSession(UserSession session, bool notify = true, bool updateCurrent = true)
    {
        if (session == null)
            return false;
        var saved = _StorageService.Put(MakeUserSessionKey(session.Username, USER_SESSION_KEY_POSTFIX), session, true);
        if (saved)
        {
            if (updateCurrent)
            {
                CurrentSession = session;
            }
            if (notify)
            {
                RaiseUserSessionUpdated();
            }
        }
        return saved;
    }

    /// <summary>
    /// Always clears the REST service's tokens, even when there is nothing to delete. With no
    /// username it targets the current session's user and returns early if there is none.
    /// CurrentSession is cleared only when it belongs to that user. It removes the stored record
    /// and username and raises a forced-logout, deleted event.
    /// </summary>
    private void DeleteUserSession(string username = null)
    {
        using var _ = _Log.LogInOut();
        _RestService.ResetTokens(null, null, 0);

        // The assignment inside the expression also fills username, which the following lines use.
        var usernameDeleted = username ?? (username = CurrentSession?.Username);
        if (string.IsNullOrEmpty(usernameDeleted))
            return;
        if (CurrentSession?.Username == username)
        {
            CurrentSession = null;
        }
        _StorageService.Delete(MakeUserSessionKey(username, USER_SESSION_KEY_POSTFIX), true);
        var storedUsernames = StoredUsernames;
        if (storedUsernames.Contains(username))
        {
            storedUsernames.Remove(username);
            _StorageService.Put(STORED_USERNAMES, storedUsernames, true);
        }
        RaiseUserSessionUpdated(forceLogout: true, deleted: true);
    }

    private UserSession GetUserSeesion(string username)
    {
        // Returns whatever storage yields for the key; a username with no record gives whatever
        // Get returns for a missing key.
        return _StorageService.Get<UserSession>(MakeUserSessionKey(username, USER_SESSION_KEY_POSTFIX), true);
    }

    private string MakeUserSessionKey(string key, string postfix = USER_SESSION_KEY_POSTFIX)
    {
        // For "user1" the key is "user1|USER_SESSION_KEY_PREFIX"; a null username yields a key
        // starting with "|", because concatenation treats null as empty.
        return key + "|" + postfix;
    }

    /// <summary>
    /// Only a 400 response with error "invalid_grant" is examined; any other response counts as
    /// valid. For that response, an unknown user, a blocked user or device, or an ordinary user
    /// outside cooldown all give false. The last case stores the session with updated cooldown and,
    /// when isOnline is false, a raised attempt count.
    /// </summary>
    private bool ValidateUserSessionLockStateForUser(string username, TokenResponse tokenResponse, bool isOnline = true)
    {
        var result = true;
        var isInvalidGrant = tokenResponse.HttpStatusCode == HttpStatusCode.BadRequest
            && tokenResponse.Error.Equals("invalid_grant");

        if (isInvalidGrant)
        {
            var userSession = GetUserSeesion(username);
            if (userSession is not null)
            {
                // These user and device states refuse the login without changing anything stored.
                if (userSession.UserStatus is UserStatus.SoftLocked or UserStatus.Deactivated or UserStatus.HardLocked
                    || userSession.DeviceStatus is DeviceStatus.SoftLocked or DeviceStatus.HardLocked)
                {
                    result = false;
                }
                else if (userSession.UserStatus != UserStatus.AcceptTermsAndConditions && userSession.DeviceStatus != DeviceStatus.RenewAuthCode)
                {
                    var loginCounter = userSession.LoginCounter;
                    var cooldownEndDate = userSession.CooldownEndDate;
                    var userStatus = userSession.UserStatus;
                    // During an active cooldown nothing is saved, but the login is still refused
                    // below.
                    var isCooldownState = LockHelper.IsCooldownState(cooldownEndDate, out var timeLeftSeconds);
                    if (!isCooldownState)
                    {
                        // An expired cooldown is cleared before the new attempt is counted.
                        if (timeLeftSeconds <= 0) // cooldown ended
                            cooldownEndDate = 0;
                        if (!isOnline)
                        {
                            // The count escalates through LockHelper's thresholds: the first set
                            // starts a cooldown and sets Locked, counts between the thresholds
                            // return to Active with no cooldown, and the second set soft locks.
                            loginCounter++;
                            if (LockHelper.IsLoginTriesThresholdMetFirstSet(loginCounter))
                            {
                                cooldownEndDate = LockHelper.GetCooldownEndDate();
                                userStatus = UserStatus.Locked;
                            }
                            else if (LockHelper.IsLoginTriesInBetweenThresholds(loginCounter))
                            {
                                cooldownEndDate = 0;
                                userStatus = UserStatus.Active;
                            }
                            else if (LockHelper.IsLoginTriesThresholdMetSecondSet(loginCounter))
                            {
                                userStatus = UserStatus.SoftLocked;
                            }
                        }

                        var newUserSession = new UserSession(userSession.Username, userSession.PasswordHash, userSession.ExpiresAt,
                            userSession.Alias, userStatus, userSession.DeviceStatus, userSession.RefreshToken, loginCounter, cooldownEndDate,
                            userSession.SoftLockDate, userSession.LastActivityDate, userSession.ValidationCodeEnteredDate,
                            userSession.IsMainDevice);
                        // Saved as current without an event.
                        SaveUserSession(newUserSession, false, true);
                    }
                    result = false;
                }
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns false for a missing session, for blocked user or device states, and for a wrong
    /// password. Users awaiting terms acceptance or devices needing a new auth code pass without
    /// further checks. A correct password also passes, but when LockHelper says a validation code
    /// is due the device is first switched to RenewAuthCode and saved as current.
    /// </summary>
    private bool ValidateUserSessionOffline(UserSession userSession, bool passwordIsValid = false)
    {
        using var _ = _Log.LogInOut();
        var result = true;
        if (userSession != null)
        {
            var userStatus = userSession.UserStatus;
            var deviceStatus = userSession.DeviceStatus;
            if (userStatus is UserStatus.SoftLocked or UserStatus.Deactivated or UserStatus.HardLocked
                || deviceStatus is DeviceStatus.SoftLocked or DeviceStatus.HardLocked)
            {
                result = false;
            }
            else if (userSession.UserStatus != UserStatus.AcceptTermsAndConditions && userSession.DeviceStatus != DeviceStatus.RenewAuthCode)
            {
                if (passwordIsValid)
                {
                    // The login still succeeds here; the caller sees the RenewAuthCode status and
                    // must ask for a code.
                    if (LockHelper.IsShouldEnterValidationCode(userSession.ValidationCodeEnteredDate))
                    {
                        var newUserSession = new UserSession(userSession.Username, userSession.PasswordHash, userSession.ExpiresAt,
                            userSession.Alias, userSession.UserStatus, DeviceStatus.RenewAuthCode, userSession.RefreshToken, userSession.LoginCounter,
                            userSession.CooldownEndDate, userSession.SoftLockDate, userSession.LastActivityDate, userSession.ValidationCodeEnteredDate,
                            userSession.IsMainDevice);
                        SaveUserSession(newUserSession, true, true);
                    }
                }
                else
                {
                    // Counts a wrong offline password with the same thresholds as the online
                    // validator, but the result is always saved here with an event.
                    var loginCounter = userSession.LoginCounter;
                    var cooldownEndDate = userSession.CooldownEndDate;
                    userStatus = userSession.UserStatus;
                    var isCooldownState = LockHelper.IsCooldownState(cooldownEndDate, out var timeLeftSeconds);
                    // Attempts made during a cooldown are not counted and change nothing stored.
                    if (!isCooldownState)
                    {
                        if (timeLeftSeconds <= 0) // cooldown ended
                            cooldownEndDate = 0;
                        loginCounter++;
                        if (LockHelper.IsLoginTriesThresholdMetFirstSet(loginCounter))
                        {
                            cooldownEndDate = LockHelper.GetCooldownEndDate();
                            userStatus = UserStatus.Locked;
                        }
                        else if (LockHelper.IsLoginTriesInBetweenThresholds(loginCounter))
                        {
                            cooldownEndDate = 0;
                            userStatus = UserStatus.Active;
                        }
                        else if (LockHelper.IsLoginTriesThresholdMetSecondSet(loginCounter))
                        {
                            userStatus = UserStatus.SoftLocked;
                        }
                        var newUserSession = new UserSession(userSession.Username, userSession.PasswordHash, userSession.ExpiresAt,
                            userSession.Alias, userStatus, userSession.DeviceStatus, userSession.RefreshToken, loginCounter,
                            cooldownEndDate, userSession.SoftLockDate, userSession.LastActivityDate, userSession.ValidationCodeEnteredDate,
                            userSession.IsMainDevice);
                        SaveUserSession(newUserSession, true, true);
                    }
                    // A wrong password always fails, whether or not the attempt was counted.
                    result = false;
                }
            }
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Passes this device's settings id together with the given name and firmware to the device
    /// service, returning its result unchanged; Failure when no device service is registered.
    /// </summary>
    public async Task<ServiceResult> DeviceNameFirmware(string deviceName, string firmware)
    {
        if (ServiceProvider.GetService<IDeviceService>() is IDeviceService deviceService)
        {
            var deviceId = _SettingsService.GetDeviceId();
            var serviceResult = await deviceService.DeviceNameFirmware(deviceId, deviceName, firmware);
            return serviceResult;
        }
        return new ServiceResult
        {
            Status = ServiceResultStatus.Failure
        };
    }

    

    #region Raise events
    /// <summary>
    /// Sends listeners a copy of the current session, the connection state, with
    /// AppService.Connected read live when none is given, and whether a session is loaded. Handlers
    /// run synchronously on the calling thread, which may be a thread-pool thread when called from
    /// ConnectivityChanged.
    /// </summary>
    private void RaiseUserSessionUpdated(bool? connected = null, bool fromLogin = false, bool forceLogout = false,
        bool deleted = false)
    {
        var userSession = new UserSession(CurrentSession);
        var userSessionEventArgs = new UserSessionEventArgs(userSession,
        connected ?? AppService.Connected, CurrentSession != null,
        fromLogin, forceLogout, deleted);
        using var _ = _Log.LogInOut(() => userSessionEventArgs.ToString());
        UserSessionUpdated?.Invoke(this, userSessionEventArgs);
        _Log.LogInformation($"RaiseUserSessionUpdated: {nameof(UserSessionUpdated)} event invoked.");
    }
    #endregion
    #endregion
}
