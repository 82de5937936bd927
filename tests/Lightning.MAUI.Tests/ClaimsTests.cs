using DeviceStandIn;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Host;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Details;
using LightningServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Xunit;
using Claim = Lightning.MAUI.Core.Services.Models.Claims.Claim;

namespace Lightning.MAUI.Tests;

/// <summary>
/// J9 claims on the map and in the list, J10 the claim summary panel, J11 claim, policy and insurer
/// details, J28 connectivity and idle time-out.
/// </summary>
[Collection(AppCollection.Name)]
public class ClaimsTests(AppFixture app)
{
	IClaimsService Claims => app.Services.GetRequiredService<IClaimsService>();

	/// <summary>J9: the server's open claims of the user sync when the map appears and show as pins and in the list; search finds one by number; refresh picks up a new one.</summary>
	[Fact]
	public async Task MapShowsSearchesAndRefreshesTheUsersOpenClaims()
	{
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.WaitFor(() => map.AllClaims.Select(c => c.ClaimNo).Order().SequenceEqual(ServerOpenClaimNos()), "the claims synced when the map appears");
		var page = await MapPageAsync();
		var pins = Pins(page);
		var list = page.GetVisualTreeDescendants().OfType<ListView>().Single();
		var open = ServerOpenClaimNos();
		await AppFixture.WaitFor(() => pins.Count == open.Count, "a pin a claim");
		Assert.Equal(open, pins.Cast<ClaimPin>().Select(p => p.Claim.ClaimNo).Order());
		Assert.Equal(open, list.ItemsSource.Cast<Claim>().Select(c => c.ClaimNo).Order());

		await AppFixture.OnMain(async () => { map.SearchInput = "cl-2025-1002"; await map.SearchClaimsByIdCommand.ExecuteAsync(null); });
		Assert.True(map.IsClaimPanelOpen);
		Assert.Equal("CL-2025-1002", Claims.SelectedClaim.ClaimNo);
		await AppFixture.OnMain(async () => { map.ClaimPanelCloseCommand.Execute(null); map.SearchInput = "CL-0000"; await map.SearchClaimsByIdCommand.ExecuteAsync(null); });
		Assert.False(map.IsClaimPanelOpen);
		Assert.Null(Claims.SelectedClaim);

		var added = AddServerClaim("CL-2025-1099");
		try
		{
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
			Assert.Contains(map.AllClaims, c => c.ClaimNo == "CL-2025-1099");
			Assert.Equal(MapViewModel.SnackbarStatus.NewClaims, map.Snackbar);
			await AppFixture.WaitFor(() => pins.Cast<ClaimPin>().Any(p => p.Claim.ClaimNo == "CL-2025-1099"), "the new claim's pin");
		}
		finally
		{
			lock (app.Store.Gate)
				app.Store["Claim"].Remove(added);
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
		}
	}

	/// <summary>J9: when the user's last claim leaves, its pin leaves the map too.</summary>
	[Fact]
	public async Task TheLastClaimLeavingTakesItsPinOffTheMap()
	{
		var user = LoginTests.NewUser(app);
		var claim = AddServerClaim("CL-2025-1098");
		lock (app.Store.Gate)
			claim["AdjusterAlias"] = user.Alias;
		try
		{
			await app.SignInAsync(user.Email, user.Password);
			var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
			var pins = Pins(await MapPageAsync());
			await AppFixture.WaitFor(() => pins.Count == 1, "the claim's pin");

			lock (app.Store.Gate)
				app.Store["Claim"].Remove(claim);
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => map.AllClaims.Count == 0 && pins.Count == 0, "an empty map");
		}
		finally
		{
			lock (app.Store.Gate)
				app.Store["Claim"].Remove(claim);
		}
	}

	/// <summary>J9: an accepted claim shows for 24 hours after acceptance, then leaves the map.</summary>
	[Theory]
	[InlineData(23, true)]
	[InlineData(25, false)]
	public async Task AnAcceptedClaimShowsForADay(int hoursAgo, bool shown)
	{
		var map = await OpenMapAsync();
		string before;
		lock (app.Store.Gate)
		{
			var claim = ServerClaim("CL-2025-1005");
			before = (string)claim["AcceptedDate"];
			claim["AcceptedDate"] = DateTime.UtcNow.AddHours(-hoursAgo).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		}
		try
		{
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
			Assert.Equal(shown, map.AllClaims.Any(c => c.ClaimNo == "CL-2025-1005"));
		}
		finally
		{
			lock (app.Store.Gate)
				ServerClaim("CL-2025-1005")["AcceptedDate"] = before;
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
		}
	}

	/// <summary>J10: call dials the insured (the claimant on a GL claim), navigate opens the maps app at the claim in driving mode.</summary>
	[Theory]
	[InlineData("CL-2025-1001")]
	[InlineData("CL-2025-1004")]
	public async Task SummaryPanelCallsTheInsuredAndNavigatesToTheClaim(string claimNo)
	{
		var map = await SelectAsync(claimNo);
		var claim = Claims.SelectedClaim;

		await AppFixture.OnMain(() => { map.PhoneCallCommand.Execute(null); map.NavigateToClaimCommand.Execute(null); return Task.CompletedTask; });

		var number = new string((claim.LineOfBusiness == "GL" ? claim.ClaimantPhoneNumber : claim.InsuredPhone).Where(char.IsDigit).ToArray());
		await AppFixture.WaitFor(() => PhoneDialerStandIn.Dialed.LastOrDefault() == number, "the dialer");
		await AppFixture.WaitFor(() => MapStandIn.Opened.LastOrDefault()?.Options.Name == claim.ClaimAddress(false), "the maps app");
		var opened = MapStandIn.Opened.Last();
		Assert.Equal((claim.Latitude, claim.Longitude, NavigationMode.Driving), (opened.Latitude, opened.Longitude, opened.Options.NavigationMode));
	}

	/// <summary>J10: the field report opens for an open claim, the rejection details for a rejected one.</summary>
	[Theory]
	[InlineData("CL-2025-1001", "FieldReportPage")]
	[InlineData("CL-2025-1003", "RejectionDetailsPage")]
	public async Task FieldReportOpensTheReportOrTheRejection(string claimNo, string route)
	{
		var map = await SelectAsync(claimNo);
		await AppFixture.OnMain(() => map.OpenFieldReportPageCommand.ExecuteAsync(null));
		await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("/" + route), route);
		await BackToMapAsync();
	}

	/// <summary>J10: photos are blocked once the field report is complete.</summary>
	[Fact]
	public async Task PhotosAreBlockedForACompleteFieldReport()
	{
		var map = await SelectAsync("CL-2025-1004");
		Assert.False(map.IsSelectedClaimEditable);
		await AppFixture.OnMain(() => map.TakePictureCommand.ExecuteAsync(null));
		await Task.Delay(500);
		Assert.Equal("//MapPage", AppFixture.Location);
	}

	/// <summary>J11: claim details show the claim, refresh it from the server, and open policy and insurer details.</summary>
	[Fact]
	public async Task DetailsShowRefreshAndOpenPolicyAndInsurer()
	{
		var details = await OpenDetailsAsync("CL-2025-1002");
		await AppFixture.WaitFor(() => details.FirstContactDate != null, "the first contact date");
		Assert.Equal(new DateTime(2025, 3, 2, 20, 0, 0, DateTimeKind.Utc), details.FirstContactDate.Value.ToUniversalTime());
		Assert.False(details.IsFirstContactDatePending);
		Assert.True(details.IsActualInspectionDateEnabled);

		string description;
		lock (app.Store.Gate)
		{
			var claim = ServerClaim("CL-2025-1002");
			description = (string)claim["Description"];
			claim["Description"] = "Updated on the server";
		}
		try
		{
			await AppFixture.OnMain(() => details.DetailsCommand.ExecuteAsync(null));
			Assert.Equal("Updated on the server", Claims.SelectedClaim.Description);
		}
		finally
		{
			lock (app.Store.Gate)
				ServerClaim("CL-2025-1002")["Description"] = description;
		}

		await AppFixture.OnMain(() => details.OpenPolicyDetailsPageCommand.ExecuteAsync(null));
		var policy = await AppFixture.ViewModelOf<PolicyDetailsPage, PolicyDetailsPageViewModel>();
		Assert.Equal(("POL-77002", "555-030-4002"), (Claims.SelectedClaim.PolicyNo, policy.InsuredPhoneByLOB));
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		await AppFixture.ViewModelOf<ClaimDetailsPage, ClaimDetailsPageViewModel>();
		await AppFixture.OnMain(() => details.OpenInsurerDetailsPageCommand.ExecuteAsync(null));
		var insurer = await AppFixture.ViewModelOf<InsurerDetailsPage, InsurerDetailsPageViewModel>();
		Assert.NotNull(insurer.CallInsurerDetails);
		await BackToMapAsync();
	}

	/// <summary>J11: the first contact, inspection date and estimate fields open time and expense capture with their activity code, locked; recorded offline, the date shows as pending.</summary>
	[Theory]
	[InlineData(ActivityCode.FirstContact)]
	[InlineData(ActivityCode.ActualInspectionDate)]
	[InlineData(ActivityCode.GrossInitialEstimate)]
	public async Task DateFieldsOpenTimeAndExpenseWithTheirActivityCode(ActivityCode code)
	{
		var details = await OpenDetailsAsync("CL-2025-1001");
		var command = code switch
		{
			ActivityCode.FirstContact => details.FirstContactCommand,
			ActivityCode.ActualInspectionDate => details.OpenActualInspectionDateCommand,
			_ => details.GrossInitialEstimateCommand
		};
		await AppFixture.WaitFor(() => command.CanExecute(null), "the field enabled");
		await AppFixture.OnMain(() => command.ExecuteAsync(null));
		var tne = await AppFixture.ViewModelOf<CaptureTimeNotesExpensePage, CaptureTimeNotesExpenseViewModel>();
		await AppFixture.WaitFor(() => tne.SelectedActivityCode?.Code == ((int)code).ToString(), "the activity code " + code);
		await Task.Delay(1000);
		Assert.False(tne.CanChangeActivityCode);

		var entries = app.Services.GetRequiredService<ITneEntryService>();
		try
		{
			await app.SetOnlineAsync(false);
			await AppFixture.OnMain(() => { tne.EntryValue = 1m; return tne.SubmitCommand.ExecuteAsync(null); });
			await AppFixture.WaitFor(() => code switch
			{
				ActivityCode.FirstContact => details.IsFirstContactDatePending,
				ActivityCode.ActualInspectionDate => details.InspectionDatePending,
				_ => details.IsGrossInitialEstimatePending
			}, "the pending date on details");
			Assert.False(command.CanExecute(null));
		}
		finally
		{
			foreach (var entry in await entries.GetTneEntriesForClaim(Claims.SelectedClaim.ClaimUniqueID))
				await entries.DeleteTneEntry(entry);
			await app.SetOnlineAsync(true);
		}
		await BackToMapAsync();
	}

	/// <summary>J28: losing the connection shows the banner; its return pings the backend and refreshes the due token.</summary>
	[Fact]
	public async Task LosingTheConnectionShowsTheBannerAndItsReturnRefreshesTheToken()
	{
		var appService = app.Services.GetRequiredService<IAppService>();
		var rest = app.Services.GetRequiredService<IRestService>();
		app.Store.TokenLifetime = TimeSpan.FromSeconds(61);
		try
		{
			var details = await OpenDetailsAsync("CL-2025-1002");
			StandIns.Connectivity.NetworkAccess = NetworkAccess.None;
			await AppFixture.WaitFor(() => !appService.Connected && !details.Connected, "offline");
			Assert.Equal(TopInfoMessageType.LostConnection, details.TopInfoMessageType);
			await AppFixture.WaitFor(() => rest.ShouldRefreshToken, "the token to fall due");
			var token = rest.AuthToken;
			app.Store.TokenLifetime = TimeSpan.FromHours(1);

			StandIns.Connectivity.NetworkAccess = NetworkAccess.Internet;
			await AppFixture.WaitFor(() => appService.Connected && details.Connected, "online again");
			await AppFixture.WaitFor(() => rest.AuthToken != token && !rest.ShouldRefreshToken, "a fresh token");
			Assert.Equal(TopInfoMessageType.Empty, details.TopInfoMessageType);
		}
		finally
		{
			app.Store.TokenLifetime = TimeSpan.FromHours(1);
			StandIns.Connectivity.NetworkAccess = NetworkAccess.Internet;
			await AppFixture.WaitFor(() => appService.Connected, "online");
		}
		await BackToMapAsync();
	}

	/// <summary>
	/// J28: a user whose token sets IdleTime to 1 minute is signed out to the Login page after a
	/// minute on the map. The app waits with Task.Delay on the real clock (no time provider), so
	/// this test takes about a minute.
	/// </summary>
	[Fact]
	public async Task AnIdleSessionTimesOutToTheLoginPage()
	{
		await app.SignInAsync("idle@claimsco.dev");
		Assert.Equal(TimeSpan.FromMinutes(1), app.Services.GetRequiredService<IAppService>().IdleTime);
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("LoginPage"), "the idle time-out", 90);
	}

	/// <summary>J28: location denied, the map shows its overlay; granted in Settings while the app is stopped, resuming it loads the claims.</summary>
	[Fact]
	public async Task ResumingAfterLocationIsGrantedInSettingsReloadsTheMap()
	{
		PermissionsStandIn.Status = PermissionStatus.Denied;
		var added = AddServerClaim("CL-2025-1098");
		try
		{
			await app.SignInAsync();
			var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
			await AppFixture.WaitFor(() => map.OverlayVisible, "the permission overlay");
			var window = (IWindow)Application.Current!.Windows[0];
			await AppFixture.OnMain(() => { window.Stopped(); return Task.CompletedTask; });
			PermissionsStandIn.Status = PermissionStatus.Granted;
			await AppFixture.OnMain(() => { window.Resumed(); return Task.CompletedTask; });
			await AppFixture.WaitFor(() => !map.OverlayVisible && map.AllClaims.Any(c => c.ClaimNo == "CL-2025-1098"), "the claims after resuming");
		}
		finally
		{
			PermissionsStandIn.Status = PermissionStatus.Granted;
			lock (app.Store.Gate)
				app.Store["Claim"].Remove(added);
		}
	}

	#region Helpers

	/// <summary>Signs in and taps refresh on the map, as the user does to load the claims.</summary>
	async Task<MapViewModel> OpenMapAsync()
	{
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
		Assert.Equal(ServerOpenClaimNos(), map.AllClaims.Select(c => c.ClaimNo).Order());
		return map;
	}

	/// <summary>The map page the user sees.</summary>
	static Task<MapPage> MapPageAsync() => AppFixture.OnMain(() => Task.FromResult((MapPage)HostPlatform.CurrentPage(Shell.Current)));

	/// <summary>The pins on the page's map.</summary>
	static IList<Microsoft.Maui.Controls.Maps.Pin> Pins(MapPage page) => page.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Maps.Map>().Single().Pins;

	/// <summary>Opens the map and taps the claim in the list.</summary>
	async Task<MapViewModel> SelectAsync(string claimNo)
	{
		var map = await OpenMapAsync();
		await AppFixture.OnMain(() => { map.SelectedListItem = map.AllClaims.First(c => c.ClaimNo == claimNo); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => Claims.SelectedClaim?.ClaimNo == claimNo && map.IsClaimPanelOpen, "the claim panel");
		return map;
	}

	async Task<ClaimDetailsPageViewModel> OpenDetailsAsync(string claimNo)
	{
		var map = await SelectAsync(claimNo);
		await AppFixture.OnMain(() => map.DetailsCommand.ExecuteAsync(null));
		return await AppFixture.ViewModelOf<ClaimDetailsPage, ClaimDetailsPageViewModel>();
	}

	static async Task BackToMapAsync()
	{
		await AppFixture.OnMain(() => Shell.Current.GoToAsync("//MapPage"));
		await AppFixture.WaitFor(() => AppFixture.Location == "//MapPage", "the map");
	}

	/// <summary>The user's claims on the server that are not accepted, or accepted less than 24 h ago.</summary>
	List<string> ServerOpenClaimNos()
	{
		lock (app.Store.Gate)
			return app.Store.ClaimsOf(app.Store.FindUser(AppFixture.Adjuster)!)
				.Where(c => c["AcceptedDate"]?.Type is null or JTokenType.Null || DateTime.Parse((string)c["AcceptedDate"]!).ToUniversalTime() > DateTime.UtcNow.AddHours(-24))
				.Select(c => (string)c["ClaimNo"]!).Order().ToList();
	}

	JObject ServerClaim(string claimNo) => app.Store["Claim"].First(c => (string)c["ClaimNo"] == claimNo);

	/// <summary>Assigns a new claim to the adjuster on the server, a copy of CL-2025-1001 with its own id and number.</summary>
	JObject AddServerClaim(string claimNo)
	{
		lock (app.Store.Gate)
		{
			var claim = (JObject)ServerClaim("CL-2025-1001").DeepClone();
			claim["Id"] = Guid.NewGuid().ToString();
			claim["ClaimNo"] = claimNo;
			claim["ClaimUniqueID"] = "CU" + claimNo;
			claim["Latitude"] = 32.81;
			app.Store["Claim"].Add(claim);
			return claim;
		}
	}

	#endregion
}
