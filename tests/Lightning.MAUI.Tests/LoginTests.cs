/*
 * Drives the running app through its sign-in page from test code. Each test navigates to the Login
 * page, sets the view model's e-mail and password, and runs its submit command on the main thread.
 * It then checks the inline error, the Shell location, or services taken from the app's own
 * container. Tests that alter an account first create a fresh user in the backend store under its
 * gate, so the shared adjuster account stays untouched. Offline cases always switch the connection
 * back in a finally block, because the fixture is shared by the whole collection, and the helpers
 * at the end are imported by the security tests too.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Security;
using Lightning.MAUI.Host;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Security;
using DeviceStandIn;
using LightningServer;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>J1 sign in (online, offline, errors and the lock), J2 biometric sign-in, J8 help and legal links before sign-in.</summary>
[Collection(AppCollection.Name)]
public class LoginTests(AppFixture app)
{
	[Fact]
	public async Task SignInOpensTheMapWithTheUsersDatabase()
	{
		// Signs in with the fixture's default account; the asserts then read the signed-in user
		// and the database state from the same service container the app uses.
		await app.SignInAsync();

		Assert.Equal("jadams", app.Services.GetRequiredService<IUserService>().User?.Alias);
		Assert.True(app.Services.GetRequiredService<IDatabaseWorker>().Initialized);
	}

	/// <summary>
	/// Each row pairs credentials with the resource key of the expected message; an e-mail of only
	/// a space counts as missing, just like an empty password.
	/// </summary>
	[Theory]
	[InlineData(AppFixture.Adjuster, "Wrong#2024", nameof(AppResources.EmailPasswordsWrong))]
	[InlineData(AppFixture.Adjuster, "", nameof(AppResources.EmailPasswordRequired))]
	[InlineData(" ", AppFixture.Password, nameof(AppResources.EmailPasswordRequired))]
	public async Task WrongOrMissingCredentialsShowTheInlineError(string email, string password, string error)
	{
		var login = await LoginPageAsync(app);

		await Submit(login, email, password);

		// The key is resolved through the resource manager so the comparison is against the text
		// the user actually sees.
		Assert.Equal(AppResources.ResourceManager.GetString(error), login.InlineError);
		// A refused submit must leave the app on the Login page.
		Assert.Contains("LoginPage", AppFixture.Location);
	}

	[Fact]
	public async Task OfflineSignInChecksTheStoredPassword()
	{
		// One online sign-in first lets the app know this user, which the offline attempts below
		// depend on.
		var user = NewUser(app);
		await app.SignInAsync(user.Email, user.Password);
		var login = await LoginPageAsync(app);
		try
		{
			await app.SetOnlineAsync(false);

			await Submit(login, user.Email, "Wrong#2024");
			Assert.Equal(AppResources.EmailPasswordsWrong, login.InlineError);
			await Submit(login, user.Email, user.Password);

			// The offline sign-in reaches the map asynchronously, so the location is polled rather
			// than asserted right after the submit.
			await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage"), "the map offline");
			Assert.Equal(user.Alias, app.Services.GetRequiredService<IUserService>().User?.Alias);
		}
		finally
		{
			// Restores the connection even when an assert fails, since later tests in the
			// collection expect the backend to be reachable.
			await app.SetOnlineAsync(true);
		}
	}

	[Fact]
	public async Task ThreeWrongPasswordsOfflineLockSignInForACooldown()
	{
		var user = NewUser(app);
		await app.SignInAsync(user.Email, user.Password);
		var login = await LoginPageAsync(app);
		try
		{
			await app.SetOnlineAsync(false);
			// The cooldown must still be off before each of the three wrong submits: it stays
			// false after attempts 1 and 2, and only the third turns it on.
			for (var attempt = 1; attempt <= 3; attempt++)
			{
				Assert.False(login.UserHasCooldown);
				await Submit(login, user.Email, "Wrong#2024");
			}
			Assert.True(login.UserHasCooldown);
			Assert.Equal(TopInfoMessageType.LockUserLock, login.TopInfoMessageType);

			// During the cooldown even the right password keeps the user on the Login page.
			await Submit(login, user.Email, user.Password);
			Assert.Contains("LoginPage", AppFixture.Location);
		}
		finally
		{
			await app.SetOnlineAsync(true);
			// The Login page keeps showing the last user's cooldown until another sign-in is tried.
			await Submit(login, "nobody@claimsco.dev", "x");
		}
	}

	[Fact]
	public async Task ASoftLockedUserIsRefusedOfflineAlsoWithTheRightPassword()
	{
		// The first submit is made online so the app learns the soft lock from the backend before
		// going offline.
		var user = NewUser(app, userStatus: "SoftLocked");
		var login = await LoginPageAsync(app);
		await Submit(login, user.Email, user.Password);
		Assert.True(login.UserSoftLocked);
		try
		{
			await app.SetOnlineAsync(false);
			// Offline, the app must keep refusing this user from what it learned online, even
			// though the password matches.
			await Submit(login, user.Email, user.Password);

			Assert.True(login.UserSoftLocked);
			Assert.False(app.Services.GetRequiredService<IAuthenticationService>().IsAuthenticated);
			Assert.Contains("LoginPage", AppFixture.Location);
		}
		finally
		{
			await app.SetOnlineAsync(true);
			// The Login page keeps showing the last user's lock until another sign-in is tried.
			await Submit(login, "nobody@claimsco.dev", "x");
		}
	}

	/// <summary>
	/// The sensor's answer comes from an environment variable read when biometric sign-in runs; a
	/// failed reading must leave the user on Login and turn biometrics off.
	/// </summary>
	[Theory]
	[InlineData("success", "MapPage")]
	[InlineData("fail", "LoginPage")]
	public async Task BiometricSignInFollowsTheSensor(string sensor, string landsOn)
	{
		var user = NewUser(app);
		await app.SignInAsync(user.Email, user.Password);
		var account = await AccountPageAsync();
		var biometrics = app.Services.GetRequiredService<IBiometricService>();
		try
		{
			HostPlatform.Answers.Enqueue(true); // "use biometrics?" -> OK
			// Setting the property raises the prompt that consumes the queued answer; enabling
			// finishes later, hence the wait that follows.
			await AppFixture.OnMain(() => { account.IsBiometricEnabled = true; return Task.CompletedTask; });
			await AppFixture.WaitFor(() => biometrics.BiometricEnabled, "biometrics enabled");

			// The app starts again: the Login page signs in with the finger.
			Environment.SetEnvironmentVariable("LIGHTNING_BIOMETRIC", sensor);
			await AppFixture.OnMain(() => Shell.Current.GoToAsync("//LoginPage"));
			// Waits until the location matches the expected page and no biometric check is still
			// running, so the failing case can't pass early just by being on Login before the
			// sensor answers.
			await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage") == (landsOn == "MapPage") && !biometrics.AuthenticatingInProgress, landsOn);
			// The extra second lets any late navigation settle before the location is checked
			// again.
			await Task.Delay(1000);

			Assert.Contains(landsOn, AppFixture.Location);
			Assert.Equal(landsOn == "MapPage", biometrics.BiometricEnabled);
		}
		finally
		{
			// Unset so later sign-ins in the collection don't read a sensor answer.
			Environment.SetEnvironmentVariable("LIGHTNING_BIOMETRIC", null);
			// Only the successful case reaches the map and needs signing out.
			if (AppFixture.Location.Contains("MapPage"))
				await SignOutAsync();
		}
		// Biometrics must end up off on both paths: after the failed reading, and after signing
		// out from the map.
		Assert.False(biometrics.BiometricEnabled);
	}

	/// <summary>
	/// Each help-desk choice is made by queuing the matching button title as the platform's answer;
	/// the results are read from the e-mail and dialer records, and the two legal links from the
	/// started intents.
	/// </summary>
	[Fact]
	public async Task HelpDeskAndLegalLinksReachTheDevice()
	{
		var login = await LoginPageAsync(app);

		HostPlatform.Answers.Enqueue(login.HDEmailButtonTitle);
		await AppFixture.OnMain(() => login.OpenHelpDeskPanelCommand.ExecuteAsync(null));
		await AppFixture.WaitFor(() => EmailStandIn.Composed.LastOrDefault()?.To.SequenceEqual(["helpdesk@support.example"]) == true, "the help-desk e-mail");
		HostPlatform.Answers.Enqueue(login.HDPhoneButtonTitle);
		await AppFixture.OnMain(() => login.OpenHelpDeskPanelCommand.ExecuteAsync(null));
		await AppFixture.WaitFor(() => PhoneDialerStandIn.Dialed.LastOrDefault() == "5550100199", "the help-desk call");
		await AppFixture.OnMain(() => login.TermsAndConditionsCommand.ExecuteAsync(null));
		await AppFixture.OnMain(() => login.PrivacyPolicyCommand.ExecuteAsync(null));

		// TakeLast(2) relies on the two commands above being the last to start intents, terms
		// first and then privacy.
		var opened = Android.Content.Context.StartedIntents.TakeLast(2).Select(i => i.Data?.ToString()).ToList();
		Assert.Equal(["https://www.company.example/terms-conditions", "https://www.company.example/global-privacy-policy"], opened);
	}

	#region Helpers (also used by SecurityTests)

	/// <summary>The Login page as the user sees it once the backend (or its absence) is known.</summary>
	internal static async Task<LoginPageViewModel> LoginPageAsync(AppFixture app)
	{
		// Navigates only when Login isn't already the current page, so an open Login page is
		// reused with its state.
		if (!AppFixture.Location.EndsWith("//LoginPage"))
			await AppFixture.OnMain(() => Shell.Current.GoToAsync("//LoginPage"));
		var login = await AppFixture.ViewModelOf<LoginPage, LoginPageViewModel>();
		// Waits until the app reports a connection, so no submit is judged before the backend's
		// state is known.
		await AppFixture.WaitFor(() => app.Services.GetRequiredService<IAppService>().Connected, "the backend");
		return login;
	}

	/// <summary>Types the e-mail and password and taps Sign in.</summary>
	internal static Task Submit(LoginPageViewModel login, string email, string password) => AppFixture.OnMain(async () =>
	{
		// Both fields are set before the command runs because the command reads them; everything
		// runs on the main thread since the view model drives UI.
		login.Email = email;
		login.Password = password;
		await login.SubmitCommand.ExecuteAsync(null);
	});

	/// <summary>A new account on the backend (a copy of the adjuster's profile), so a test may change it freely.</summary>
	internal static UserRecord NewUser(AppFixture app, string userStatus = "Active", string deviceStatus = "Active")
	{
		// Holds the store's gate so the record is added safely while the backend may read its
		// users from another thread.
		lock (app.Store.Gate)
		{
			// Seven hex characters of a new GUID give a short alias unlikely to clash between
			// tests; a GUID starting 3f2a9c1b gives the alias t3f2a9c1.
			var alias = "t" + Guid.NewGuid().ToString("N")[..7];
			var email = alias + "@claimsco.dev";
			// Deep-cloning the adjuster's profile keeps edits away from the shared account; the
			// id, alias and e-mail are then replaced so the backend sees a separate user.
			var profile = (JObject)app.Store.FindUser(AppFixture.Adjuster)!.Profile.DeepClone();
			profile["Id"] = Guid.NewGuid().ToString();
			profile["Alias"] = alias;
			profile["UserEmail"] = email;
			// The password is built from the alias, so it differs per user; the auth code and
			// accepted terms are fixed, so only the two statuses vary between callers.
			var user = new UserRecord { Email = email, Password = "Test#" + alias, Alias = alias, UserStatus = userStatus, NewDeviceStatus = deviceStatus, AuthCode = "975310", TermsAccepted = true, Profile = profile };
			app.Store.Users.Add(user);
			return user;
		}
	}

	/// <summary>
	/// Pops the pages pushed on a top-level section (auth code, new password on Login): Shell keeps
	/// them when the app jumps to another top-level page, and shows them again on coming back.
	/// </summary>
	internal static Task PopLoginStackAsync(string route = "LoginPage") => AppFixture.OnMain(async () =>
	{
		// Finds the section whose current item has the given route; First throws if none matches.
		var section = Shell.Current.Items.SelectMany(i => i.Items).First(s => s.CurrentItem?.Route == route);
		// Pops only when pages sit above the root, without animation.
		if (section.Stack.Count > 1)
			await section.Navigation.PopToRootAsync(false);
	});

	/// <summary>Map → My account.</summary>
	internal static async Task<AccountPageViewModel> AccountPageAsync()
	{
		// Starts from the map's command, so the caller must already be signed in and on the map.
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.MyAccountPageCommand.ExecuteAsync(null));
		return await AppFixture.ViewModelOf<AccountPage, AccountPageViewModel>();
	}

	/// <summary>Map → My account → Sign out, back on the Login page.</summary>
	internal static async Task SignOutAsync()
	{
		var account = await AccountPageAsync();
		await AppFixture.OnMain(() => account.LogoutCommand.ExecuteAsync(null));
		// Signing out ends asynchronously, so the Login page is polled for.
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("LoginPage"), "the login page after signing out");
	}

	#endregion
}
