/*
 * Walks the account flows around sign-in: device verification by code, forgot and change password,
 * terms acceptance, and the account page. Each test reaches its page through the Login helpers or
 * Shell navigation, sets view-model properties and runs commands on the main thread. It then
 * checks inline errors and reads the backend's users and mail under the store's gate. Tests that
 * leave pages pushed on a top-level section pop them at the end, since Shell would show them again
 * on returning there. Expected errors go through Text, which turns a resource key into the shown
 * string.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Security;
using Lightning.MAUI.Host;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Security;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Lightning.MAUI.Tests.LoginTests;

namespace Lightning.MAUI.Tests;

/// <summary>J3 auth code, J4 forgot password, J5 change password, J6 terms and conditions, J7 account and sign out.</summary>
[Collection(AppCollection.Name)]
public class SecurityTests(AppFixture app)
{
	[Fact]
	public async Task ANewDeviceIsVerifiedWithTheMailedCode()
	{
		// A device status of New means sign-in must pass through the code page before the map.
		var user = NewUser(app, deviceStatus: "New");
		await Submit(await LoginPageAsync(app), user.Email, user.Password);
		var authCode = await AppFixture.ViewModelOf<AuthCodePage, AuthCodePageViewModel>();

		// Requesting a new code makes the backend mail one; the latest mail to this user is read
		// under the gate.
		await AppFixture.OnMain(() => authCode.RequestNewAuthCodeCommand.ExecuteAsync(null));
		string mailed;
		lock (app.Store.Gate)
			mailed = app.Store.Mail.Last(m => m.To == user.Email).Body;
		// The mailed code must differ from the one set on the record, so entering the old code
		// below proves it was replaced.
		Assert.NotEqual("975310", mailed);
		await EnterCode(authCode, "");
		Assert.Equal(Text("AuthCodeRequired"), authCode.InlineError);
		await EnterCode(authCode, "975310");
		Assert.Equal("The authorization code is not valid.", authCode.InlineError);
		// Only the mailed code is accepted and leads on to the map.
		await EnterCode(authCode, mailed);

		await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage"), "the map after the code");
		// The code page stays pushed on the Login section, so it is popped before the next test
		// shows Login.
		await PopLoginStackAsync();
	}

	[Theory]
	[InlineData("", "EmailRequired")]
	[InlineData("adjuster@claimsco", "EmailInvalid")]
	public async Task ForgotPasswordNeedsAValidEmail(string email, string error)
	{
		var forgot = await ForgotPasswordPageAsync();

		await AppFixture.OnMain(async () => { forgot.Email = email; await forgot.SubmitCommand.ExecuteAsync(null); });

		Assert.Equal(Text(error), forgot.InlineError);
		// A failed check must keep the page on its first step.
		Assert.False(forgot.IsStepTwo);
		await PopLoginStackAsync();
	}

	[Fact]
	public async Task ForgotPasswordMailsATemporaryPasswordThatLeadsToANewOne()
	{
		var user = NewUser(app);
		// An address whose top-level domain has more than three letters.
		lock (app.Store.Gate)
			user.Email = user.Alias + "@claimsco.example";
		var forgot = await ForgotPasswordPageAsync();

		await AppFixture.OnMain(async () => { forgot.Email = user.Email; await forgot.SubmitCommand.ExecuteAsync(null); });
		// A valid address moves the page to its second step; submitting again there makes the
		// backend mail the temporary password.
		Assert.True(forgot.IsStepTwo);
		await AppFixture.OnMain(() => forgot.SubmitCommand.ExecuteAsync(null));
		string temporary;
		lock (app.Store.Gate)
			temporary = app.Store.Mail.Last(m => m.To == user.Email).Body;
		// Signing in with the temporary password leads to the first-password page, not the map.
		await Submit(await LoginPageAsync(app), user.Email, temporary);

		var update = await AppFixture.ViewModelOf<UpdatePasswordPage, UpdatePasswordPageViewModel>();
		// The texts are polled because the page fills them after it appears; they must match the
		// first-password title and the view model's own info message.
		await AppFixture.WaitFor(() => PasswordPageTexts() == (AppResources.UpdateFirstPasswordPageTitle, update.InfoMessage), "the first-password page's texts");
		Assert.False(update.ShowCurrentPasswordActionIcon);
		await PopLoginStackAsync();
	}

	[Fact]
	public async Task FirstLoginSetsANewPasswordThatSignsIn()
	{
		// New user and new device: sign-in passes the code page first, then the first-password
		// page.
		var user = NewUser(app, userStatus: "New", deviceStatus: "New");
		await Submit(await LoginPageAsync(app), user.Email, user.Password);
		var authCode = await AppFixture.ViewModelOf<AuthCodePage, AuthCodePageViewModel>();
		await EnterCode(authCode, "975310");
		var update = await AppFixture.ViewModelOf<UpdatePasswordPage, UpdatePasswordPageViewModel>();
		await AppFixture.WaitFor(() => PasswordPageTexts() == (AppResources.UpdateFirstPasswordPageTitle, update.InfoMessage), "the first-password page's texts");

		// A mismatch is reported under the new password, while a wrong current password shows in
		// the page's inline error, which the selector picks.
		Assert.Equal(Text("PasswordsNotMatch"), await ChangePassword(update, user.Password, "Newpass#2025", "Newpass#2026"));
		Assert.Equal(Text("CurrentPasswordInvalid"), await ChangePassword(update, "Wrong#2024", "Newpass#2025", "Newpass#2025", error: u => u.InlineError));
		// With the right current password and matching new ones the change goes through.
		await ChangePassword(update, user.Password, "Newpass#2025", "Newpass#2025");

		await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage"), "the map after the new password");
		await PopLoginStackAsync();
		// The backend record must hold the new password and the user must be active again.
		lock (app.Store.Gate)
			Assert.Equal(("Newpass#2025", "Active"), (user.Password, user.UserStatus));
	}

	/// <summary>
	/// Every row sends the same value as new and confirm password, so only the rule under test can
	/// fail; the empty row gives the required message instead.
	/// </summary>
	[Theory]
	[InlineData("Np#2025", "NewPasswordInvalid")] // too short
	[InlineData("newpass#2025", "NewPasswordInvalid")] // no capital
	[InlineData("NEWPASS#2025", "NewPasswordInvalid")] // no small letter
	[InlineData("Newpass#word", "NewPasswordInvalid")] // no digit
	[InlineData("Newpass2025", "NewPasswordInvalid")] // no symbol
	[InlineData("", "NewPasswordRequired")]
	public async Task NewPasswordRules(string password, string error)
	{
		// Uses the default account and opens the page from My account, so it shows the
		// change-password texts rather than the first-password ones.
		await app.SignInAsync();
		var account = await AccountPageAsync();
		await AppFixture.OnMain(() => account.OpenUpdatePasswordPageCommand.ExecuteAsync(null));
		var update = await AppFixture.ViewModelOf<UpdatePasswordPage, UpdatePasswordPageViewModel>();
		await AppFixture.WaitFor(() => PasswordPageTexts() == (AppResources.UpdatePasswordPageTitle, AppResources.UpdatePasswordInfoMessage), "the change-password page's texts");

		Assert.Equal(Text(error), await ChangePassword(update, AppFixture.Password, password, password));
		// Returns to the map directly so the next test starts from a known page.
		await AppFixture.OnMain(() => Shell.Current.GoToAsync("//MapPage"));
	}

	[Fact]
	public async Task AUserWhoMustAcceptTheTermsReadsAcceptsEntersTheCodeAndReachesTheMap()
	{
		// This backend account still has terms to accept, so sign-in opens the terms page first.
		await Submit(await LoginPageAsync(app), "terms@claimsco.dev", AppFixture.Password);
		var terms = await AppFixture.ViewModelOf<TermsAndConditionsPage, TermsAndConditionsPageViewModel>();
		// The terms text loads after the page appears, so the wait ends once it matches the
		// backend's text.
		await AppFixture.WaitFor(() => terms.Text == app.Store.TermsText, "the terms text");
		Assert.Equal(AppResources.AcceptButton, terms.ButtonText);
		await AppFixture.OnMain(() => terms.SubmitCommand.ExecuteAsync(null));

		// Accepting leads on to the code page; the code is the one this account holds on the
		// backend.
		await EnterCode(await AppFixture.ViewModelOf<AuthCodePage, AuthCodePageViewModel>(), "864209");
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage"), "the map after the code");
		await PopLoginStackAsync();
		lock (app.Store.Gate)
		{
			var user = app.Store.FindUser("terms@claimsco.dev")!;
			// Accepting must be recorded on the backend and make the user active.
			Assert.Equal((true, "Active"), (user.TermsAccepted, user.UserStatus));
		}
	}

	[Fact]
	public async Task DecliningTheTermsSignsOut()
	{
		var user = NewUser(app);
		await app.SignInAsync(user.Email, user.Password);
		// The token is kept so the test can check afterwards that the backend no longer accepts
		// it.
		var token = app.Services.GetRequiredService<IRestService>().AuthToken;

		// Passing false for the bool parameter opens the terms page in its decline mode, as the
		// button text then confirms.
		await AppFixture.OnMain(() => Shell.Current.GoToAsync("TermsAndConditionsPage", new Dictionary<string, object> { ["bool"] = false }));
		var terms = await AppFixture.ViewModelOf<TermsAndConditionsPage, TermsAndConditionsPageViewModel>();
		Assert.Equal(AppResources.DeclineButton, terms.ButtonText);
		await AppFixture.OnMain(() => terms.SubmitCommand.ExecuteAsync(null));

		// Declining may land on the splash page or already on Login, so either counts.
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("SplashPage") || AppFixture.Location.Contains("LoginPage"), "the start after declining");
		// The splash runs its connectivity check and ping before it may go on: let it finish.
		await Task.Delay(2000);
		Assert.False(app.Services.GetRequiredService<IAuthenticationService>().IsAuthenticated);
		lock (app.Store.Gate)
		{
			Assert.Equal((false, "AcceptTermsAndConditions"), (user.TermsAccepted, user.UserStatus));
			// The old token must no longer authenticate on the backend.
			Assert.Null(app.Store.Authenticate("Bearer " + token));
		}
		// The terms page was pushed on the map's section, so that stack is the one popped.
		await PopLoginStackAsync("MapPage");
	}

	[Fact]
	public async Task AccountShowsTheProfileChangesTheLogLevelAndSignsOut()
	{
		await app.SignInAsync();
		var account = await AccountPageAsync();
		var settings = app.Services.GetRequiredService<IAppSettingsService>();
		var token = app.Services.GetRequiredService<IRestService>().AuthToken;

		Assert.Equal(("Jordan Adams", "adjuster@claimsco.dev"), (account.AdjusterName, account.AdjusterEmail));
		Assert.Equal($"{settings.AppSettings.Version} ({settings.AppSettings.BuildNumber}) - DEV", account.Version);
		// The app's log file for today; its length before changing the level marks where the new
		// lines start.
		var log = new FileInfo(Path.Combine(FileSystem.AppDataDirectory, "logs", $"Log-{DateTime.Now:yyyyMMdd}.log"));
		var written = log.Length;
		HostPlatform.Answers.Enqueue(AppResources.Detailed);
		await AppFixture.OnMain(() => account.ChangeLogLevelCommand.ExecuteAsync(null));
		// Detailed maps to Verbose, and DEBUG lines must then appear after the recorded offset.
		Assert.Equal((LogEventLevel.Verbose, AppResources.Detailed), (settings.LogLevel, account.LogLevel));
		Assert.Contains("|DEBUG|", LogSince(log, written));
		// Cancelling the prompt leaves the level as it was.
		HostPlatform.Answers.Enqueue(AppResources.Cancel);
		await AppFixture.OnMain(() => account.ChangeLogLevelCommand.ExecuteAsync(null));
		Assert.Equal(AppResources.Detailed, account.LogLevel);
		HostPlatform.Answers.Enqueue(AppResources.Basic);
		await AppFixture.OnMain(() => account.ChangeLogLevelCommand.ExecuteAsync(null));
		Assert.Equal(AppResources.Basic, account.LogLevel);
		// A new FileInfo is created because an existing one keeps the length it read earlier.
		written = new FileInfo(log.FullName).Length;
		await AppFixture.OnMain(() => account.ChangeLogLevelCommand.ExecuteAsync(null));
		// Lines written while Basic is set must carry no DEBUG entries.
		Assert.DoesNotContain("|DEBUG|", LogSince(log, written));
		await AppFixture.OnMain(() => account.LogfilesCommand.ExecuteAsync(null));
		await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("LogsPage"), "the log files page");
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));

		// Waits until the account page is back before signing out from it.
		await AppFixture.ViewModelOf<AccountPage, AccountPageViewModel>();
		await AppFixture.OnMain(() => account.LogoutCommand.ExecuteAsync(null));
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("LoginPage"), "the login page after signing out");
		lock (app.Store.Gate)
			Assert.Null(app.Store.Authenticate("Bearer " + token));
		Assert.False(app.Services.GetRequiredService<IAuthenticationService>().IsAuthenticated);
	}

	#region Helpers

	/// <summary>What the app's log file got after its first <paramref name="from"/> bytes.</summary>
	private static string LogSince(FileInfo log, long from)
	{
		// ReadWrite sharing lets the read succeed while the app still has the file open for
		// writing.
		using var stream = new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		// Skips everything written before the offset.
		stream.Position = from;
		return new StreamReader(stream).ReadToEnd();
	}

	/// <summary>The text the user sees for a validation message key.</summary>
	private static string Text(string key) => AppResources.ResourceManager.GetString(key) ?? key;

	private async Task<ForgotPasswordPageViewModel> ForgotPasswordPageAsync()
	{
		var login = await LoginPageAsync(app);
		await AppFixture.OnMain(() => { login.ForgotPasswordCommand.Execute(null); return Task.CompletedTask; });
		return await AppFixture.ViewModelOf<ForgotPasswordPage, ForgotPasswordPageViewModel>();
	}

	private static Task EnterCode(AuthCodePageViewModel authCode, string code) => AppFixture.OnMain(async () =>
	{
		authCode.AuthCode = code;
		await authCode.SubmitCommand.ExecuteAsync(null);
	});

	/// <summary>The title and the info text the password page shows (read on the main thread).</summary>
	private static (string, string) PasswordPageTexts()
	{
		var page = HostPlatform.CurrentPage(Shell.Current);
		// Reads the title and the first Label in the page's ContentStack; a missing layout or
		// label yields null, so the comparison fails and the caller's wait keeps polling.
		return (page.Title, page.FindByName<VerticalStackLayout>("ContentStack")?.Children.OfType<Label>().FirstOrDefault()?.Text);
	}

	/// <summary>Types the three passwords, taps Submit and gives the error the page shows under the new password (or the one <paramref name="error"/> picks).</summary>
	private static Task<string> ChangePassword(UpdatePasswordPageViewModel update, string current, string password, string confirm, Func<UpdatePasswordPageViewModel, string>? error = null) => AppFixture.OnMain(async () =>
	{
		update.CurrentPassword = current;
		update.ConfirmPassword = confirm;
		update.NewPassword = password;
		await update.SubmitCommand.ExecuteAsync(null);
		// Returns the new-password error unless the caller passes a selector for another message.
		return (error ?? (u => u.NewPasswordInlineError))(update);
	});

	#endregion
}
