using Lightning.MAUI.Host;
using Lightning.MAUI.Core.Plugins.Network;
using LightningServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// The app as the host starts it: the device stand-ins and the main-thread dispatcher, the backend
/// stand-in on a free loopback port, MauiProgram.CreateMauiApp() and the App's window with its
/// lifecycle. One app per test run (App.ServiceProvider is static), shared by every test class.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
	public WebApplication Server { get; private set; } = null!;
	public Store Store { get; private set; } = null!;
	public MauiApp App { get; private set; } = null!;
	public IServiceProvider Services => App.Services;

	public async Task InitializeAsync()
	{
		Server = LightningServerApp.Build(0);
		await Server.StartAsync();
		Store = Server.Services.GetRequiredService<Store>();
		Console.WriteLine("[test] backend at " + Store.BaseUrl);
		App = await HostPlatform.StartAsync(configure: app => app.Services.GetRequiredService<INetworkConfig>().BaseUrl = Store.BaseUrl);
	}

	public async Task DisposeAsync() => await Server.StopAsync();

	/// <summary>Runs on the app's main thread, as a tap or a page event would.</summary>
	public static Task<T> OnMain<T>(Func<Task<T>> action) => MainThread.InvokeOnMainThreadAsync(action);

	public static Task OnMain(Func<Task> action) => MainThread.InvokeOnMainThreadAsync(action);

	/// <summary>Waits until the condition holds (background work, navigation), or fails the test.</summary>
	public static async Task WaitFor(Func<bool> condition, string what, int seconds = 20)
	{
		var until = DateTime.UtcNow.AddSeconds(seconds);
		while (!await MainThread.InvokeOnMainThreadAsync(condition))
		{
			if (DateTime.UtcNow > until)
				throw new TimeoutException("Timed out waiting for " + what);
			await Task.Delay(100);
		}
	}

	/// <summary>Turns the device's network off or on and waits until the app has seen it.</summary>
	public async Task SetOnlineAsync(bool online)
	{
		DeviceStandIn.StandIns.Connectivity.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
		await WaitFor(() => Services.GetRequiredService<Core.Services.IAppService>().Connected == online, online ? "online" : "offline");
	}

	public static string Location => Shell.Current?.CurrentState?.Location?.OriginalString ?? "";

	/// <summary>The view model of the page the user sees now, once that page is of type <typeparamref name="TPage"/>.</summary>
	public static async Task<TViewModel> ViewModelOf<TPage, TViewModel>() where TPage : Page
	{
		await WaitFor(() => HostPlatform.CurrentPage(Shell.Current) is TPage { BindingContext: TViewModel }, typeof(TPage).Name);
		return await MainThread.InvokeOnMainThreadAsync(() => (TViewModel)HostPlatform.CurrentPage(Shell.Current).BindingContext);
	}

	/// <summary>
	/// Signs in on the Login page as the user would (email, password, Sign in), starting from the
	/// Login page (signing out first when someone is signed in), and waits for the Map page.
	/// </summary>
	public async Task SignInAsync(string email = Adjuster, string password = Password)
	{
		// The splash page (after a sign-out) goes on to the Login page by itself: the user waits for it.
		await WaitFor(() => !Location.Contains("SplashPage"), "the splash page to go on");
		if (!Location.EndsWith("//LoginPage"))
			await OnMain(async () =>
			{
				// Shell keeps each section's pushed pages: the user backs out to the Login page itself.
				await Shell.Current.GoToAsync("//LoginPage");
				await Shell.Current.Navigation.PopToRootAsync(false);
			});
		var login = await ViewModelOf<UI.Pages.Security.LoginPage, Core.ViewModels.Security.LoginPageViewModel>();
		await WaitFor(() => Services.GetRequiredService<Core.Services.IAppService>().Connected, "the backend");
		await OnMain(async () =>
		{
			login.Email = email;
			login.Password = password;
			await login.SubmitCommand.ExecuteAsync(null);
		});
		await WaitFor(() => Location.Contains("MapPage"), "the map page after signing in as " + email);
		// Pages the last user left pushed over the map: the user backs out to the map itself.
		if (!Location.EndsWith("//MapPage"))
			await OnMain(() => Shell.Current.Navigation.PopToRootAsync(false));
		await WaitFor(() => Location.EndsWith("//MapPage"), "the map page");
	}

	public const string Adjuster = "adjuster@claimsco.dev";
	public const string Password = "Lightning#2024";
}

[CollectionDefinition(Name)]
public sealed class AppCollection : ICollectionFixture<AppFixture>
{
	public const string Name = "app";
}
