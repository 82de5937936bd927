using Lightning.MAUI.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// The start: SplashPage runs AppService.Init (network check, ping to the backend) and goes on to
/// LoginPage.
/// </summary>
[Collection(AppCollection.Name)]
public class StartTests(AppFixture app)
{
	[Fact]
	public async Task SplashPingsTheBackendAndGoesToLogin()
	{
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("LoginPage") || AppFixture.Location.Contains("MapPage"), "the login page");

		await AppFixture.WaitFor(() => app.Services.GetRequiredService<IAppService>().Connected, "the ping to the backend");
	}
}
