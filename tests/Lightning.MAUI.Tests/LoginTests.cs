using Lightning.MAUI.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>J1: sign in with email and password.</summary>
[Collection(AppCollection.Name)]
public class LoginTests(AppFixture app)
{
	[Fact]
	public async Task SignInOpensTheMapWithTheUsersDatabase()
	{
		await app.SignInAsync();

		Assert.Equal("jadams", app.Services.GetRequiredService<IUserService>().User?.Alias);
	}
}
