/*
 * Drives the running app through sign-in syncs and push notifications against the fixture's
 * in-memory server store. Tests edit that store under app.Store.Gate, since the requests the app
 * makes read the same tables. Each edit is undone in a finally, so the next test finds the seeded
 * data. SignInAndSyncAsync starts most tests: it signs in and waits for DeviceSyncCompleted.
 * OnAnotherMainDevice wraps it so that the server names a different main device. The ByName
 * orderer fixes the order of the tests, which share one app through the collection.
 */
using Firebase.Messaging;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Notifications;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Host;
using LightningServer;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Claim = Lightning.MAUI.Core.Services.Models.Claims.Claim;

namespace Lightning.MAUI.Tests;

/// <summary>
/// J26: the device sync after sign-in. J27: push registration, push messages and a tapped notification.
/// </summary>
[Collection(AppCollection.Name)]
[TestCaseOrderer("Lightning.MAUI.Tests.SyncTests+ByName", "Lightning.MAUI.Tests")]
public class SyncTests(AppFixture app)
{
	/// <summary>
	/// The server gets a finished tracking for the adjuster's first claim. After the sync, that
	/// tracking must be in the local repository along with every claim, form and work code, and
	/// this device must be main.
	/// </summary>
	[Fact]
	public async Task J26_SignInOnANewMainDeviceSyncsTheServersDataAndMakesItMain()
	{
		var trackingId = Guid.NewGuid();
		lock (app.Store.Gate)
			app.Store["Tracking"].Add(new JObject
			{
				["Id"] = trackingId, ["TrackingTypeId"] = app.Store["TrackingType"][0]["Id"], ["ClaimId"] = ServerClaims()[0]["Id"],
				["Active"] = false, ["Start"] = "2025-03-02T10:00:00Z", ["End"] = "2025-03-02T11:00:00Z",
			});

		try
		{
			await OnAnotherMainDevice(SignInAndSyncAsync);

			Assert.True(Auth.IsMainDevice);
			// Both id lists are sorted, so the check ignores the order the repository returns.
			Assert.Equal(ServerClaims().Select(c => (Guid)c["Id"]!).Order(), (await Repo<Claim>().GetAllAsync()).Select(c => c.Id!.Value).Order());
			lock (app.Store.Gate)
			{
				// .Result is used because C# allows no await inside a lock. The lock holds the
				// server's table counts still while they are compared.
				Assert.Equal(app.Store["Form"].Count, Repo<Form>().GetAllAsync().Result.Count);
				Assert.Equal(app.Store["WorkCodes"].Count, Repo<WorkCode>().GetAllAsync().Result.Count);
			}
			Assert.Contains(await Repo<Tracking>().GetAllAsync(), t => t.Id == trackingId);
		}
		finally
		{
			// The tracking row is removed even on failure, so later tests see only the seeded
			// trackings.
			RemoveServerRows("Tracking", trackingId);
		}
	}

	/// <summary>
	/// On a device that is not the main one the server wins; local inspection data the server lacks
	/// asks first: Keep (the alert's cancel) keeps and sends it, Discard drops it.
	/// </summary>
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public async Task J26_LocalInspectionDataTheServerLacksAsksToKeepOrDiscardIt(bool discard, bool kept)
	{
		// The first sync fills the local claims. The result saved next exists only on the device,
		// so the server lacks it.
		await SignInAndSyncAsync();
		var accepted = ClaimStatusId.Accepted.GetGuid();
		// First throws if every synced claim is Accepted.
		var claim = (await Repo<Claim>().GetAllAsync()).First(c => c.StatusId != accepted);
		var result = new ClaimResult { ClaimId = claim.Id!.Value, FormId = Guid.NewGuid(), StartDate = DateTime.UtcNow };
		await Repo<ClaimResult>().SaveAsync(result);

		// The queued answer goes to the alert raised during the second sync: false picks Keep and
		// true picks Discard. The row (false, true) expects the result on both sides afterwards,
		// and the row (true, false) expects it gone from both.
		HostPlatform.Answers.Enqueue(discard);
		await OnAnotherMainDevice(SignInAndSyncAsync);

		Assert.Equal(kept, await Repo<ClaimResult>().AnyAsync(r => r.Id == result.Id));
		lock (app.Store.Gate)
			Assert.Equal(kept, app.Store["ClaimResult"].Any(r => Store.Same(r["Id"], result.Id.ToString())));
		Assert.True(Auth.IsMainDevice);
	}

	[Fact]
	public async Task J27_A_TappingARejectedClaimNotificationOpensItsRejectionDetails()
	{
		await SignInAndSyncAsync();
		var (claimId, posted) = await PostRejectedClaimNotificationAsync();

		// The tap starts the activity with the notification's intent; the map then pre-selects the claim.
		Microsoft.Maui.ApplicationModel.Platform.CurrentActivity!.Intent = posted.ContentIntent!.Intent;
		var map = await AppFixture.ViewModelOf<UI.Pages.MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));

		await RejectionDetailsOpenForAsync(claimId);
	}

	[Fact]
	public async Task J27_D_TappingANotificationWhileTheAppRunsOpensItsRejectionDetails()
	{
		await SignInAndSyncAsync();
		// The first claim's details are open and the notification is for the second claim, so the
		// check below proves that the tap switched the selected claim.
		await OpenDetailsAsync((Guid)ServerClaims()[0]["Id"]!);
		var (claimId, posted) = await PostRejectedClaimNotificationAsync();

		// Sending the content intent plays the tap while the app is already running.
		posted.ContentIntent!.Send();

		await RejectionDetailsOpenForAsync(claimId);
	}

	[Fact]
	public async Task J27_B_TheDeviceRegistersForPushesAndAnAssignedClaimAppearsInTheList()
	{
		// The token arrives before sign-in and again after it. Each delivery must end in a server
		// registration under the adjuster's alias.
		FirebaseMessagingService.DeliverToken("fcm-token-j27");
		await SignInAndSyncAsync();
		bool Registered(string token) { lock (app.Store.Gate) return app.Store["DeviceRegistration"].Any(r => Store.Same(r["handle"], token) && Store.Same(r["Alias"], "jadams")); }
		await AppFixture.WaitFor(() => Registered("fcm-token-j27"), "the device registration");
		FirebaseMessagingService.DeliverToken("fcm-token-j27-new");
		await AppFixture.WaitFor(() => Registered("fcm-token-j27-new"), "the new token's registration");

		// A new server claim is assigned to the adjuster, and the push alone must bring it into
		// the map's list.
		var id = NewServerClaim();
		try
		{
			Push(NotificationType.ClaimAssignedNotification, id);

			var map = await AppFixture.ViewModelOf<UI.Pages.MapPage, MapViewModel>();
			await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.Id == id), "the assigned claim in the list");
		}
		finally
		{
			RemoveServerRows("Claim", id);
		}
	}

	/// <summary>An unassigned claim leaves the device: through the claim sync online, at once offline.</summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async Task J27_C_AnUnassignedClaimLeavesTheList(bool online)
	{
		await SignInAndSyncAsync();
		var id = NewServerClaim();
		// The claim is first brought in by an assigned push and its details are opened, so the
		// unassign push has to close them.
		Push(NotificationType.ClaimAssignedNotification, id);
		await Until(() => Repo<Claim>().AnyAsync(c => c.Id == id), "the assigned claim");
		await OpenDetailsAsync(id);
		// With the claim reassigned on the server, an online claim sync no longer returns it.
		lock (app.Store.Gate)
			app.Store["Claim"].First(c => Store.Same(c["Id"], id.ToString()))["AdjusterAlias"] = "someone-else";

		var appService = app.Services.GetRequiredService<IAppService>();
		try
		{
			if (!online)
			{
				// Offline, the test waits for the app to notice the lost network before pushing,
				// so the push meets the offline path.
				DeviceStandIn.StandIns.Connectivity.NetworkAccess = NetworkAccess.None;
				await AppFixture.WaitFor(() => !appService.Connected, "offline");
			}
			Push(NotificationType.ClaimUnassignedNotification, id);

			await Until(async () => !await Repo<Claim>().AnyAsync(c => c.Id == id), "the claim to leave the device");
			await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("//MapPage"), "the map in place of the claim's details");
			// Online, the map's list must drop the claim. Offline, only the claims service's
			// update state is checked, and it must be HasUpdates.
			if (online)
			{
				var map = await AppFixture.ViewModelOf<UI.Pages.MapPage, MapViewModel>();
				await AppFixture.WaitFor(() => !map.AllClaims.Any(c => c.Id == id), "the claim to leave the list");
			}
			else
				Assert.Equal(ClaimUpdateState.HasUpdates, app.Services.GetRequiredService<IClaimsService>().UpdateState);
		}
		finally
		{
			// The network is restored and awaited before the row is removed, so the next test
			// starts online.
			DeviceStandIn.StandIns.Connectivity.NetworkAccess = NetworkAccess.Internet;
			await AppFixture.WaitFor(() => appService.Connected, "online again");
			RemoveServerRows("Claim", id);
		}
	}

	#region Helpers

	IAuthenticationService Auth => app.Services.GetRequiredService<IAuthenticationService>();

	IRepository<T> Repo<T>() => app.Services.GetRequiredService<IRepository<T>>();

	/// <summary>Waits, off the main thread, until the database query holds.</summary>
	static async Task Until(Func<Task<bool>> condition, string what)
	{
		// The condition is checked before each 100 ms pause, so a condition that already holds
		// returns at once. After 20 seconds of false results, a TimeoutException names what was
		// awaited.
		for (var until = DateTime.UtcNow.AddSeconds(20); !await condition(); await Task.Delay(100))
			if (DateTime.UtcNow > until)
				throw new TimeoutException("Timed out waiting for " + what);
	}

	/// <summary>
	/// The rows are copied into a list inside the lock, so callers can index them after it is
	/// released. Callers use [0] and [1], so the adjuster needs at least two claims.
	/// </summary>
	List<JObject> ServerClaims()
	{
		lock (app.Store.Gate)
			return app.Store.ClaimsOf(app.Store.FindUser(AppFixture.Adjuster)!).ToList();
	}

	/// <summary>A new claim assigned to the adjuster on the server, copied from a seeded one.</summary>
	Guid NewServerClaim()
	{
		var id = Guid.NewGuid();
		lock (app.Store.Gate)
		{
			// The seeded row is deep-cloned so that it stays untouched. The nested ServerClaims
			// call takes Gate again, which a C# lock allows on the same thread.
			var claim = (JObject)ServerClaims()[0].DeepClone();
			claim["Id"] = id;
			// For example, an id starting 3f2a9c gets the number CL-J27-3f2a.
			claim["ClaimNo"] = "CL-J27-" + id.ToString()[..4];
			app.Store["Claim"].Add(claim);
		}
		return id;
	}

	void RemoveServerRows(string table, Guid id)
	{
		lock (app.Store.Gate)
			app.Store[table].RemoveAll(r => Store.Same(r["Id"], id.ToString()));
	}

	/// <summary>Posts a rejected-claim notification for the adjuster's second claim, as the app posts one.</summary>
	async Task<(Guid ClaimId, Android.App.Notification Posted)> PostRejectedClaimNotificationAsync()
	{
		var claim = ServerClaims()[1];
		await app.Services.GetRequiredService<INotificationManager>().SendNotificationAsync(NotificationType.ClaimRejectedNotification,
			"Claim rejected", "Report rejected", new ClaimRejectedPayload { ClaimId = (Guid)claim["Id"]!, ClaimNo = (string)claim["ClaimNo"]! });
		// Posted is locked while its last entry is read, and that entry is the notification just
		// sent.
		lock (Android.App.NotificationManager.Posted)
			return ((Guid)claim["Id"]!, Android.App.NotificationManager.Posted.Last().Notification);
	}

	/// <summary>The tapped claim's rejection details open with the claim selected; then back to the map.</summary>
	async Task RejectionDetailsOpenForAsync(Guid claimId)
	{
		// The claim must be selected once the page is up. Going back to //MapPage leaves the app
		// where the next step expects it.
		await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("//MapPage/RejectionDetailsPage"), "the rejection details over the map");
		Assert.Equal(claimId, app.Services.GetRequiredService<IClaimsService>().SelectedClaim?.Id);
		await AppFixture.OnMain(() => Shell.Current.GoToAsync("//MapPage"));
	}

	/// <summary>Taps the claim's pin on the map and opens its details.</summary>
	static async Task OpenDetailsAsync(Guid claimId)
	{
		var map = await AppFixture.ViewModelOf<UI.Pages.MapPage, MapViewModel>();
		await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.Id == claimId), "the claim on the map");
		await AppFixture.OnMain(async () =>
		{
			await map.OpenClaimPanel(map.AllClaims.First(c => c.Id == claimId));
			await map.DetailsCommand.ExecuteAsync(null);
		});
		await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("//MapPage/ClaimDetailsPage"), "the claim's details");
	}

	/// <summary>A push message for the claim, as the server sends it.</summary>
	static void Push(NotificationType type, Guid claimId)
		=> FirebaseMessagingService.Deliver(new RemoteMessage(new Dictionary<string, string>
		{
			["notificationType"] = type.ToString(),
			["payload"] = JsonConvert.SerializeObject(new BaseClaimPayload { ClaimId = claimId, ClaimNo = "CL" }),
		}));

	/// <summary>Signs in and waits for the device sync that follows.</summary>
	async Task SignInAndSyncAsync()
	{
		var sync = app.Services.GetRequiredService<ISynchronizationService>();
		// An earlier sync is waited out first, so the completion caught below belongs to this
		// sign-in.
		await AppFixture.WaitFor(() => !sync.IsDeviceSyncInProgress, "an earlier device sync");
		var done = new TaskCompletionSource();
		// The handler is attached before signing in, so a fast sync cannot complete unseen.
		// TrySetResult lets any later raises pass harmlessly.
		EventHandler completed = (_, _) => done.TrySetResult();
		sync.DeviceSyncCompleted += completed;
		try
		{
			await app.SignInAsync();
			// A sync that has not finished within 30 seconds throws TimeoutException. The handler
			// is detached either way.
			await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
		}
		finally
		{
			sync.DeviceSyncCompleted -= completed;
		}
	}

	/// <summary>Runs the body while the server names another device the user's main device.</summary>
	async Task OnAnotherMainDevice(Func<Task> body)
	{
		var user = app.Store.FindUser(AppFixture.Adjuster)!;
		string? mine;
		lock (app.Store.Gate)
			(mine, user.MainDeviceId) = (user.MainDeviceId, "another-device");
		try
		{
			await body();
		}
		finally
		{
			lock (app.Store.Gate)
				user.MainDeviceId = mine;
			// Answers the body did not use are cleared so that they cannot reach a later alert.
			HostPlatform.Answers.Clear();
		}
	}

	/// <summary>Runs this class's tests in name order, so that each run meets the app in the same state.</summary>
	public sealed class ByName : ITestCaseOrderer
	{
		/// <summary>
		/// Ordinal name order runs J26_Local before J26_Sign ('L' before 'S'), then J27_A through
		/// J27_D. Both rows of a theory share one name and keep their given order, since OrderBy is
		/// stable.
		/// </summary>
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
			=> testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
	}

	#endregion
}
