/*
 * Keeps the signed-in user's profile in User. When connected it loads the profile from the user
 * service client; when offline it reads it from secure local storage. Each fetched profile is
 * cached under a key built from its email, while offline lookup uses the session username, so a
 * cached profile is found only when the two match. Session updates are handled on a background
 * task: a deleted session removes the cached profile, and an active authenticated session reloads
 * User and raises UserChanged. The remaining public methods pass straight through to the client.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Services.Models.Users;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services;

/// <inheritdoc cref="IUserService" />
public class UserService : IUserService
{
    #region Fields

    private const string USER_KEY_POSTFIX = "USER_KEY_POSTFIX";

    private readonly IUserServiceClient _UserServiceClient;
    private readonly ILocalStorageService _StorageService;
    private readonly IAuthenticationService _AuthenticationService;
    private readonly ILogger<UserService> _Log;

    #endregion Fields

    #region Constructors

    public UserService(IUserServiceClient userServiceClient,
        ILocalStorageService storageService,
        IAuthenticationService authenticationService,
        ILogger<UserService> logProvider)
    {
        _Log = logProvider;
        _Log.LogDebug("{Type} - Creating constructor", nameof(UserService));

        _UserServiceClient = userServiceClient;
        _StorageService = storageService;
        _AuthenticationService = authenticationService;
        _AuthenticationService.UserSessionUpdated += OnUserSessionUpdated;
    }

    /// <summary>
    /// Removes the session subscription added in the constructor.
    /// </summary>
    ~UserService()
    {
        _AuthenticationService.UserSessionUpdated -= OnUserSessionUpdated;
    }

    /// <summary>
    /// Handles the UserSessionUpdated event of the AuthenticationService.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void OnUserSessionUpdated(object sender, UserSessionEventArgs e)
    {
        // The handler returns before this work finishes, so UserChanged is raised from a
        // thread-pool thread.
        Task.Run(async () =>
        {
            using var log = _Log.LogInOut(() => $"{nameof(UserService)}.{nameof(OnUserSessionUpdated)}: {e}");
            if (e.Deleted)
            {
                DeleteUser(e.UserSession?.Username);
            }
            else if (e.Authenticated &&
                !e.ForceLogout &&
                e.UserSession != null &&
                e.UserSession.UserStatus == UserStatus.Active &&
                e.UserSession.DeviceStatus == DeviceStatus.Active)
            {
                // User is cleared first, so a failed online fetch or a missing offline profile
                // leaves it null rather than holding the previous user.
                User = null;
                await RefreshUserAsync(e.UserSession.Username, e.Connected);

                // Raised even when the refresh left User null.
                UserChanged?.Invoke(this, new EventArgs());
                _Log.LogInformation("OnUserSessionUpdated: UserChanged event invoked.");
            }
        }).ConfigureAwait(false);
    }

    #endregion Constructors

    #region Public Properties

    public User User { get; private set; }

    #endregion Public Properties

    public event EventHandler UserChanged;

    #region Public Methods

    private Task<ServiceResult<User>> GetCurrentUserAsync()
    {
        return _UserServiceClient.GetCurrentUser();
    }

    public Task<ServiceResult<TermsAndConditions>> GetTermsAndConditionsTextAsync()
    {
        return _UserServiceClient.GetTermsAndConditionsText();
    }

    public Task<ServiceResult<bool>> TermsAndConditionsAsync(bool accepted)
    {
        return _UserServiceClient.TermsAndConditions(accepted);
    }

    public Task<ServiceResult> SendAuthCodeAsync(string authCode, string deviceId)
    {
        return _UserServiceClient.SendAuthCode(authCode, deviceId);
    }

    public Task<ServiceResult> RequestAuthCodeAsync()
    {
        return _UserServiceClient.RequestAuthCode();
    }

    public Task<ServiceResult> UpdatePasswordAsync(string oldPassword, string newPassword)
    {
        return _UserServiceClient.UpdatePassword(oldPassword, newPassword);
    }

    public Task<ServiceResult<bool>> ForgotPasswordAsync(string email)
    {
        return _UserServiceClient.ForgotPassword(email);
    }

    private string MakeUserKey(string key, string postfix = USER_KEY_POSTFIX) =>
        key + "|" + postfix;

    /// <summary>
    /// The connected flag picks the source: remote fetch and cache when true, secure local storage
    /// when false.
    /// </summary>
    public async Task RefreshUserAsync(string username, bool connected)
    {
        using var _ = _Log.LogInOut();
        if (connected)
        {
            await InitUserAsync();
        }
        else
        {
            InitUser(username);
        }
    }

    private async Task InitUserAsync()
    {
        using var _ = _Log.LogInOut();
        var result = await GetCurrentUserAsync();
        // Only an Ok result with a profile goes on; any other result leaves User as it was.
        if (result.Status != ServiceResultStatus.Success || result.Payload == null)
        {
            return;
        }

        User = result.Payload;
        User.Authenticated = true;
        _Log.LogDebug($"Initializing User: {User.Email}");
        // Caching under the email lets a later offline start restore this profile, provided the
        // username given then equals this email.
        _StorageService.Put(name: MakeUserKey(User.Email), User, secure: true);
    }

    private void InitUser(string username)
    {
        using var _ = _Log.LogInOut();

        // An empty or null username leaves User unchanged.
        if (string.IsNullOrEmpty(username))
        {
            return;
        }

        // User becomes null when nothing is stored under this key, which is why Authenticated is
        // set only after the null check.
        User = _StorageService.Get<User>(name: MakeUserKey(username), secure: true);
        if (User != null)
        {
            User.Authenticated = true;
        }
        _Log.LogDebug($"Initializing User Local: {User?.Email}");
    }

    private void DeleteUser(string username)
    {
        _StorageService.Delete(name: MakeUserKey(username), secure: true);
    }

    #endregion Public Methods
}
