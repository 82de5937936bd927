using System.Reflection;
using DeviceStandIn;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Lightning.MAUI.UI.Pages;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// Issue 6: every page the Shell can show is created as navigation creates it, XAML and bindings
/// included, with its view model from DI.
/// </summary>
[Collection(AppCollection.Name)]
public class PagesTests(AppFixture app)
{
	static readonly MethodInfo _GetOrCreateContent = typeof(Routing).GetMethod("GetOrCreateContent", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, [typeof(string), typeof(IServiceProvider)])!;

	[Fact]
	public async Task EveryRoutedPageIsCreatedWithItsViewModel()
	{
		await app.SignInAsync();
		var routes = typeof(Routes).GetFields().Select(f => (string)f.GetValue(null)!).Select(r => r.TrimStart('/')).Append("SplashPage").Distinct().ToList();
		// The report pages show the selected claim's current form, as the Field Report page leaves them.
		var claims = app.Services.GetRequiredService<IClaimsService>();
		var inspection = app.Services.GetRequiredService<IInspectionService>();
		IList<Core.Services.Models.Claims.Claim> local = [];
		for (var tries = 0; tries < 100 && local.Count == 0; tries++, await Task.Delay(200))
			local = (await claims.GetClaimsWhereAsync(c => true)).Payload ?? [];
		var claimId = local.First().Id.Value;
		await AppFixture.OnMain(async () =>
		{
			await claims.SetSelectedClaimById(claimId);
			await inspection.Initialize();
			await inspection.SelectForm(inspection.FormsAndCompleteness.First().Form);
		});
		var errors = MainThreadDispatcher.Errors.Count;
		var failures = new List<string>();

		foreach (var route in routes)
		{
			await AppFixture.OnMain(() =>
			{
				try
				{
					// Top-level pages are the Shell's own items; the rest are pushed routes.
					var page = Shell.Current.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).FirstOrDefault(c => c.Route == route) is IShellContentController content
						? content.GetOrCreateContent()
						: (Page)_GetOrCreateContent.Invoke(null, [route, app.Services])!;
					var viewModel = page.BindingContext as BasePageViewModel;
					if (viewModel == null || !viewModel.GetType().Name.StartsWith(page.GetType().Name.Replace("Page", "")))
						failures.Add($"{route}: binding context {page.BindingContext?.GetType().Name ?? "null"}");
				}
				catch (Exception ex)
				{
					var error = ex is TargetInvocationException ? ex.InnerException : ex;
					Console.WriteLine($"[test] {route}: {error}");
					failures.Add($"{route}: {error.GetType().Name} {error.Message}");
				}
				return Task.CompletedTask;
			});
		}

		Assert.True(failures.Count == 0, string.Join("\n", failures));
		Assert.Equal(errors, MainThreadDispatcher.Errors.Count);
	}
}
