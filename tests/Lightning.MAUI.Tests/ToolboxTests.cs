/*
 * Drives the toolbox journeys of the running app the way a user does. Helpers sign in, pick a
 * claim on the map, open its details and tap toolbar items, while the AppFixture helpers run each
 * step on the main thread and poll for the page or value that should follow. Checks cover both
 * sides: the view models and local repositories on the device, and the fixture's server store,
 * whose tables are read and edited under app.Store.Gate. Rows or fields a test changes on the
 * server are put back in a finally, so later tests in the shared app find the seeded claims.
 */
using DeviceStandIn;
using System.Reflection;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Hover;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.ViewModels.Hover;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.Core.ViewModels.Security;
using Lightning.MAUI.Core.ViewModels.Toolbox;
using Lightning.MAUI.UI.Pages.Gallery;
using Lightning.MAUI.UI.Pages.Hover;
using Lightning.MAUI.UI.Pages.Reports;
using Lightning.MAUI.UI.Pages.Security;
using Lightning.MAUI.UI.Pages.Toolbox;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.ActivityLog;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Host;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.ActivityLog;
using Lightning.MAUI.UI.Pages.Details;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;

namespace Lightning.MAUI.Tests;

/// <summary>J20–J25: activity and submission log, toolbox, Hover, contents inventory sheet and log, send logs.</summary>
[Collection(AppCollection.Name)]
public class ToolboxTests(AppFixture app)
{
	#region J20 activity and submission log

	[Fact]
	public async Task SubmissionLogShowsTheSubmittedReportGrouped()
	{
		// A partial document with two reports is created for the claim. The activity log's single
		// entry then leads to a submission log with one group of that type holding both report
		// names.
		await OpenClaimAsync("CL-2025-1002");
		var result = await app.Services.GetRequiredService<IDocumentationService>().CreatePartialDocument(new() { ["Property Report"] = true, ["Liability Report"] = true });
		Assert.Equal(Core.Shared.Enums.ServiceResultStatus.Success, result.Status);

		await Tap(Menu.ActivityLogMenuItem);
		var activity = await AppFixture.ViewModelOf<ActivityLogPage, ActivityLogPageViewModel>();
		await AppFixture.OnMain(() => { activity.Items.Single().Command.Execute(null); return Task.CompletedTask; });
		var log = await AppFixture.ViewModelOf<SubmissionLogPage, SubmissionLogPageViewModel>();
		await AppFixture.WaitFor(() => log.Logs.Count > 0, "the submission log");

		var item = Assert.Single(log.Logs);
		Assert.Equal("Partial Report", item.ReportType);
		// Sorting the names in descending order puts Property before Liability, so the check
		// ignores the order in which they are stored.
		Assert.Equal(new[] { "Property Report", "Liability Report" }, item.ReportNames.OrderByDescending(n => n));
	}

	[Fact]
	public async Task SubmissionLogGroupsByTypeInTwoMinuteBucketsAtUtcMinusFive()
	{
		// Four rows for one claim: A, B and D are full reports and C is a partial one. The
		// expected labels are five hours behind UTC (10:00:10Z shows as 05:00:10), and each group
		// carries its first row's time. D comes 111 seconds after A yet forms its own group, so
		// the expected grouping uses fixed two-minute slots (10:00–10:02, 10:02–10:04), not spans
		// measured from a group's first row. C stands apart by type.
		var added = AddServerRows("ActivityLog", "c0000000-0000-0000-0000-000000000006",
			Row("SubmissionDate", "2025-03-10T10:00:10Z", "ReportType", "Full Report", "ReportName", "A"),
			Row("SubmissionDate", "2025-03-10T10:01:50Z", "ReportType", "Full Report", "ReportName", "B"),
			Row("SubmissionDate", "2025-03-10T10:01:55Z", "ReportType", "Partial Report", "ReportName", "C"),
			Row("SubmissionDate", "2025-03-10T10:02:01Z", "ReportType", "Full Report", "ReportName", "D"));
		try
		{
			var log = await OpenSubmissionLogAsync("CL-2025-1006");

			// Each group is turned into text and the texts are sorted, so the check does not
			// depend on the page's order.
			var groups = log.Logs.Select(l => $"{l.ReportType} {l.SubmissionDate:HH:mm:ss} {string.Join("+", l.ReportNames)}").OrderBy(g => g);
			Assert.Equal(new[] { "Full Report 05:00:10 A+B", "Full Report 05:02:01 D", "Partial Report 05:01:55 C" }, groups);
		}
		finally { RemoveServerRows("ActivityLog", added); }
	}

	[Fact]
	public async Task SubmissionLogOfflineShowsTheStoredRows()
	{
		// The first, online view gives the count to expect. The extra server row is added only
		// after that view.
		var online = await OpenSubmissionLogAsync("CL-2025-1001");
		var shown = online.Logs.Count;
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		var added = AddServerRows("ActivityLog", "c0000000-0000-0000-0000-000000000001", Row("SubmissionDate", "2025-03-11T10:00:00Z", "ReportType", "Full Report", "ReportName", "Later"));
		try
		{
			// Offline, a new view model must show the same count, with an empty flag that matches
			// it, and must lack the later row. That proves it was built from the stored rows and
			// not from the server.
			await app.SetOnlineAsync(false);
			await OpenFromActivityLogAsync();
			var offline = await AppFixture.ViewModelOf<SubmissionLogPage, SubmissionLogPageViewModel>();
			await AppFixture.WaitFor(() => offline != online && offline.Logs.Count == shown && offline.IsListEmpty == (shown == 0), "the stored rows");
			Assert.DoesNotContain(offline.Logs, l => l.ReportNames.Contains("Later"));
		}
		finally
		{
			// The added row is removed and the network restored, so the next test starts online
			// with the seeded log.
			RemoveServerRows("ActivityLog", added);
			await app.SetOnlineAsync(true);
		}
	}

	#endregion

	#region J21 toolbox

	[Fact]
	public async Task ToolboxOffersHoverAndContentsReport()
	{
		// With Hover enabled in the server's settings, the toolbox lists the Hover item first and
		// the contents report second.
		var toolbox = await OpenToolboxAsync("CL-2025-1001");

		Assert.True((bool)app.Store.AppSettings["IsHoverEnabled"]!);
		Assert.Collection(toolbox.Items, i => Assert.IsType<HoverReportToolboxItemViewModel>(i), i => Assert.IsType<ContentsReportItemViewModel>(i));
	}

	[Fact]
	public async Task ToolboxHidesHoverOnATaskPlusClaim()
	{
		// ServerClaim returns the live row, so setting ServiceType changes what the server serves.
		// refresh: true makes the map fetch the claim again.
		var claim = ServerClaim("c0000000-0000-0000-0000-000000000003");
		var was = claim["ServiceType"]!;
		claim["ServiceType"] = "CXPTSKPL";
		try
		{
			var toolbox = await OpenToolboxAsync("CL-2025-1003", refresh: true);
			// This service type makes the selected claim a Task Plus claim, and the toolbox then
			// offers only the contents report.
			Assert.True(app.Services.GetRequiredService<IClaimsService>().SelectedClaim.IsTaskPlus);
			Assert.IsType<ContentsReportItemViewModel>(Assert.Single(toolbox.Items));
		}
		finally { claim["ServiceType"] = was; }
	}

	#endregion

	#region J22 Hover

	[Fact]
	public async Task HoverInteriorJobIsCreatedStoredAndOpened()
	{
		LauncherStandIn.Schemes.Add("hover");
		var hover = await OpenHoverAsync("CL-2025-1001");
		var interior = (HoverReportItemViewModel)hover.Items.First();
		Assert.Equal(HoverReportType.Interior, interior.ReportType);

		HostPlatform.Answers.Enqueue(true); // "Open" in the confirm dialog
		await AppFixture.WaitFor(() => interior.IsEnabled, "the interior row");
		// The launch count is taken before the tap, so Opened[opened] is the link that this tap
		// opened.
		var opened = LauncherStandIn.Opened.Count;
		await AppFixture.OnMain(() => { interior.Command.Execute(null); return Task.CompletedTask; });

		await AppFixture.WaitFor(() => LauncherStandIn.Opened.Count > opened, "the Hover app");
		// The job the app created is read back from the claim's server rows. Both the launched
		// link and the locally stored job must carry its deep link.
		var job = ServerRows("HoverJob", "c0000000-0000-0000-0000-000000000001").Single(j => (int)j["ReportType"]! == 8);
		Assert.Equal((string)job["HoverDeepLink"]!, LauncherStandIn.Opened[opened]);
		var local = await app.Services.GetRequiredService<IRepository<HoverJob>>().WhereAsync(j => j.ReportType == HoverReportType.Interior);
		Assert.Contains(local, j => j.HoverDeepLink == (string)job["HoverDeepLink"]!);
	}

	[Fact]
	public async Task HoverIsRefusedWithoutALossAddress()
	{
		var claim = ServerClaim("c0000000-0000-0000-0000-000000000006");
		var was = claim["LossAddress1"]!;
		// LossAddress1 is cleared on the live server row, and the refresh that follows gives the
		// app a claim with no loss address.
		claim["LossAddress1"] = null;
		try
		{
			var hover = await OpenHoverAsync("CL-2025-1006", refresh: true);
			var interior = (HoverReportItemViewModel)hover.Items.First();
			await AppFixture.WaitFor(() => interior.IsEnabled, "the interior row");
			// The command is not awaited, so the 500 ms pause gives it time to act before the
			// server is checked for a job.
			await AppFixture.OnMain(async () => { interior.Command.Execute(null); await Task.Delay(500); });

			Assert.Empty(ServerRows("HoverJob", "c0000000-0000-0000-0000-000000000006"));
		}
		finally { claim["LossAddress1"] = was; }
	}

	[Fact]
	public async Task HoverRoofAndFullExteriorExcludeEachOther()
	{
		LauncherStandIn.Schemes.Add("hover");
		var hover = await OpenHoverAsync("CL-2025-1002");
		await AppFixture.OnMain(() => { hover.Items.OfType<HoverOpenExteriorPageItemViewModel>().Single().Command.Execute(null); return Task.CompletedTask; });
		var exterior = await AppFixture.ViewModelOf<HoverExteriorPage, HoverExteriorPageViewModel>();
		var roof = (HoverReportItemViewModel)exterior.Items.First(i => i.ReportType == HoverReportType.Roof);
		var full = (HoverReportItemViewModel)exterior.Items.First(i => i.ReportType == HoverReportType.FullExterior);
		await AppFixture.WaitFor(() => roof.IsEnabled && full.IsEnabled, "both exterior rows");

		var hoverService = app.Services.GetRequiredService<IHoverService>();
		// The service's private delegate field behind HoverJobSubmitted is read by reflection.
		// Once the exterior view model is among its targets, the page is listening for
		// submissions, so the roof tap below cannot complete before the page hears it.
		var submitted = hoverService.GetType().GetField(nameof(IHoverService.HoverJobSubmitted), BindingFlags.Instance | BindingFlags.NonPublic)!;
		await AppFixture.WaitFor(() => ((Delegate?)submitted.GetValue(hoverService))?.GetInvocationList().Any(d => d.Target == exterior) == true, "the page to finish initializing");

		// The queued true confirms the roof job, and the full exterior row must then turn
		// disabled.
		HostPlatform.Answers.Enqueue(true);
		await AppFixture.OnMain(() => { roof.Command.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => !full.IsEnabled, "Full Exterior to be disabled");
		// Tapping the disabled row and pausing 500 ms shows that it creates nothing: the roof row
		// stays enabled and the claim has exactly one job on the server.
		await AppFixture.OnMain(async () => { full.Command.Execute(null); await Task.Delay(500); });

		Assert.True(roof.IsEnabled);
		Assert.Equal(new[] { 2 }, ServerRows("HoverJob", "c0000000-0000-0000-0000-000000000002").Select(j => (int)j["ReportType"]!));
	}

	#endregion

	#region J23 contents inventory sheet

	[Fact]
	public async Task ContentInventorySheetItemIsSavedAndSubmittedWithPhotos()
	{
		// Saving keeps the item on the device as ReadyToSubmit with the typed fields, the quantity
		// text "2" read as 2, the Good condition and the photo's Base64. The cleared item name
		// shows that the form was reset after the save.
		var (report, sheet) = await OpenSheetAsync("CL-2025-1002");
		await FillItemAsync(sheet, "Sofa");
		await AppFixture.OnMain(() => { sheet.LocalSubmitCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => sheet.ItemName == "", "the item to be saved");
		var items = app.Services.GetRequiredService<IRepository<ContentInventorySheetItem>>();
		var saved = (await items.WhereAsync(i => i.ItemName == "Sofa")).Single();
		Assert.Equal((ItemStatus.ReadyToSubmit, 2, "Living room", "5", ItemConditions.Good), (saved.ItemStatus, saved.Quantity, saved.LocationByRoom, saved.AgeInYears, saved.Condition));
		Assert.NotEmpty(saved.Photo1Base64);

		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		report = await AppFixture.ViewModelOf<ContentsReportPage, ContentsReportPageViewModel>();
		// Back on the contents report, the sheet is toggled on; submit is enabled only after that,
		// and the queued true confirms it.
		await AppFixture.OnMain(() => { report.Items.OfType<ContentInventorySheetToggleViewModel>().Single().IsContentInventorySheetToggled = true; return Task.CompletedTask; });
		await AppFixture.WaitFor(() => report.CanSubmit, "submit to be enabled");
		HostPlatform.Answers.Enqueue(true); // confirm the submission
		await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));

		await AppFixture.WaitFor(() => ServerRows("ContentInventorySheetItem", "c0000000-0000-0000-0000-000000000002").Any(i => (string?)i["ItemName"] == "Sofa"), "the sheet on the server");
		var sent = ServerRows("ContentInventorySheetItem", "c0000000-0000-0000-0000-000000000002").Single(i => (string?)i["ItemName"] == "Sofa");
		Assert.Equal((saved.Photo1, saved.Photo1FileName), ((string?)sent["Photo1"], (string?)sent["Photo1FileName"])); // the photo goes by name, its bytes stay local
		Assert.False(string.IsNullOrEmpty(saved.Photo1));
		// Once the server has the row, the local item must move on to Submitted.
		await AppFixture.WaitFor(() => items.FirstOrDefaultAsync(i => i.Id == saved.Id).Result?.ItemStatus == ItemStatus.Submitted, "the item marked Submitted");
	}

	[Fact]
	public async Task ContentInventorySheetRefusesADuplicateName()
	{
		var (_, sheet) = await OpenSheetAsync("CL-2025-1006");
		await FillItemAsync(sheet, "Lamp");
		await AppFixture.OnMain(() => { sheet.LocalSubmitCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => sheet.ItemName == "", "the first item to be saved");
		// The second name differs only in case, so the save is refused. The name stays in the
		// form, and only one ReadyToSubmit item matches lamp when case is ignored.
		await FillItemAsync(sheet, "LAMP");
		await AppFixture.OnMain(async () => { sheet.LocalSubmitCommand.Execute(null); await Task.Delay(500); });

		Assert.Equal("LAMP", sheet.ItemName);
		var items = await app.Services.GetRequiredService<IRepository<ContentInventorySheetItem>>().WhereAsync(i => i.ItemStatus == ItemStatus.ReadyToSubmit);
		Assert.Single(items, i => string.Equals(i.ItemName, "lamp", StringComparison.OrdinalIgnoreCase));
	}

	[Fact]
	public async Task ContentInventorySheetOfflineIsQueuedAndSentWhenOnline()
	{
		var (report, sheet) = await OpenSheetAsync("CL-2025-1001");
		await FillItemAsync(sheet, "Television");
		await AppFixture.OnMain(() => { sheet.LocalSubmitCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => sheet.ItemName == "", "the item to be saved");
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		report = await AppFixture.ViewModelOf<ContentsReportPage, ContentsReportPageViewModel>();
		var items = app.Services.GetRequiredService<IRepository<ContentInventorySheetItem>>();
		try
		{
			// Submitting offline must leave the item QueuedForSync and absent from the server.
			await app.SetOnlineAsync(false);
			await AppFixture.OnMain(() => { report.Items.OfType<ContentInventorySheetToggleViewModel>().Single().IsContentInventorySheetToggled = true; return Task.CompletedTask; });
			HostPlatform.Answers.Enqueue(true);
			await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => items.FirstOrDefaultAsync(i => i.ItemName == "Television").Result?.ItemStatus == ItemStatus.QueuedForSync, "the item queued");
			Assert.DoesNotContain(ServerRows("ContentInventorySheetItem", "c0000000-0000-0000-0000-000000000001"), i => (string?)i["ItemName"] == "Television");
		}
		finally { await app.SetOnlineAsync(true); }

		// Once the network is back, the queued item reaches the server with no further tap, and
		// the local item then turns Submitted.
		await AppFixture.WaitFor(() => ServerRows("ContentInventorySheetItem", "c0000000-0000-0000-0000-000000000001").Any(i => (string?)i["ItemName"] == "Television"), "the queued item sent", 40);
		await AppFixture.WaitFor(() => items.FirstOrDefaultAsync(i => i.ItemName == "Television").Result?.ItemStatus == ItemStatus.Submitted, "the item marked Submitted");
	}

	#endregion

	#region J24 contents inventory log

	[Fact]
	public async Task ContentInventoryLogShowsSubmissionsNewestFirstAndExpands()
	{
		// Two log rows are added oldest first: one item on 28/02/2025 and two on 05/03/2025. The
		// page must list the later submission first, so its order comes from the dates and not
		// from the order of the rows.
		var added = AddServerRows("ContentInventoryLog", "c0000000-0000-0000-0000-000000000004",
			Row("SubmissionDateTime", "28/02/2025 09:00AM", "ContentInventoryDataId", Guid.NewGuid().ToString(), "ContentInventories", new JArray(Item("Chair"))),
			Row("SubmissionDateTime", "05/03/2025 09:00AM", "ContentInventoryDataId", Guid.NewGuid().ToString(), "ContentInventories", new JArray(Item("Desk"), Item("Shelf"))));
		try
		{
			// The log is opened from the sheet page's toolbar.
			var (_, sheet) = await OpenSheetAsync("CL-2025-1004");
			await Tap(Menu.ContentsInventoryLogMenuItem);
			var log = await AppFixture.ViewModelOf<ContentInventoryLogPage, ContentInventoryLogPageViewModel>();
			await AppFixture.WaitFor(() => log.ContentInventoryLogs.Count == 2, "the two submissions");

			var (newest, oldest) = (log.ContentInventoryLogs[0], log.ContentInventoryLogs[1]);
			Assert.StartsWith("Chair", oldest.Description);
			// Groups start collapsed. The newest holds no rows until it is expanded, then holds
			// both of its items, and holds none again after the second tap.
			Assert.Empty(newest);
			await AppFixture.OnMain(() => { log.ExpandOrCollapseGroupCommand.Execute(newest); return Task.CompletedTask; });
			await AppFixture.WaitFor(() => newest.Count == 2, "the group to expand");
			await AppFixture.OnMain(() => { log.ExpandOrCollapseGroupCommand.Execute(newest); return Task.CompletedTask; });
			await AppFixture.WaitFor(() => newest.Count == 0, "the group to collapse");
		}
		finally { RemoveServerRows("ContentInventoryLog", added); }
	}

	#endregion

	#region J25 send logs

	[Fact]
	public async Task LogsAreUploadedAndSentToTheGivenEmail()
	{
		// Sends the log files from the account page to an entered address. The server store must
		// then list every shown file in its Logs table and hold a mail to that address whose body
		// names each file.
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.MyAccountPageCommand.ExecuteAsync(null));
		var account = await AppFixture.ViewModelOf<AccountPage, AccountPageViewModel>();
		await AppFixture.OnMain(() => account.LogfilesCommand.ExecuteAsync(null));
		var logs = await AppFixture.ViewModelOf<LogsPage, LogsViewModel>();
		await AppFixture.WaitFor(() => logs.Files.Count > 0, "the log files");
		// Every listed file lies under the logs folder of the app data directory.
		Assert.All(logs.Files, f => Assert.StartsWith(Path.Combine(FileSystem.Current.AppDataDirectory, "logs"), f.Path));

		await AppFixture.OnMain(async () => { logs.Email = "support.team@claimsco.dev"; await logs.SendCommand.ExecuteAsync(null); });

		// The lock keeps the server's Logs and Mail lists still while they are checked.
		lock (app.Store.Gate)
		{
			Assert.All(logs.Files, f => Assert.Contains(app.Store["Logs"], l => (string?)l["Name"] == f.Name));
			Assert.Contains(app.Store.Mail, m => m.To.Contains("support.team@claimsco.dev") && logs.Files.All(f => m.Body.Contains(Path.GetFileName(f.Path))));
		}
	}

	#endregion

	#region Helpers

	Core.Infrastructure.IMenuItemFactory Menu => app.Services.GetRequiredService<Core.Infrastructure.IMenuItemFactory>();

	/// <summary>Signs in, picks the claim in the map's list and opens its details, as the user does.</summary>
	async Task<ClaimDetailsPageViewModel> OpenClaimAsync(string claimNo, bool refresh = false)
	{
		// The claim list is refreshed when asked to or when the claim is not yet on the map.
		// Selecting the list item must make it the service's selected claim before Details runs.
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		var claims = app.Services.GetRequiredService<IClaimsService>();
		if (refresh || !map.AllClaims.Any(c => c.ClaimNo == claimNo))
			await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null)); // the user pulls to refresh
		await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.ClaimNo == claimNo), "claim " + claimNo);
		await AppFixture.OnMain(() => { map.SelectedListItem = map.AllClaims.First(c => c.ClaimNo == claimNo); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => claims.SelectedClaim?.ClaimNo == claimNo, "the claim panel");
		await AppFixture.OnMain(() => map.DetailsCommand.ExecuteAsync(null));
		return await AppFixture.ViewModelOf<ClaimDetailsPage, ClaimDetailsPageViewModel>();
	}

	async Task<SubmissionLogPageViewModel> OpenSubmissionLogAsync(string claimNo)
	{
		await OpenClaimAsync(claimNo);
		await Tap(Menu.ActivityLogMenuItem);
		await OpenFromActivityLogAsync();
		var log = await AppFixture.ViewModelOf<SubmissionLogPage, SubmissionLogPageViewModel>();
		// Either rows or the empty flag means the log has loaded, so claims with no submissions
		// also return.
		await AppFixture.WaitFor(() => log.Logs.Count > 0 || log.IsListEmpty, "the submission log");
		return log;
	}

	static async Task OpenFromActivityLogAsync()
	{
		var activity = await AppFixture.ViewModelOf<ActivityLogPage, ActivityLogPageViewModel>();
		// Single fails unless the activity log offers exactly one entry.
		await AppFixture.OnMain(() => { activity.Items.Single().Command.Execute(null); return Task.CompletedTask; });
	}

	async Task<ToolboxPageViewModel> OpenToolboxAsync(string claimNo, bool refresh = false)
	{
		await OpenClaimAsync(claimNo, refresh);
		await Tap(Menu.ToolBoxMenuItem);
		return await AppFixture.ViewModelOf<ToolboxPage, ToolboxPageViewModel>();
	}

	async Task<HoverPageViewModel> OpenHoverAsync(string claimNo, bool refresh = false)
	{
		var toolbox = await OpenToolboxAsync(claimNo, refresh);
		// The Hover page is reached through the toolbox's Hover item. Single fails when the
		// toolbox lacks that item, as on a Task Plus claim.
		await AppFixture.OnMain(() => { toolbox.Items.OfType<HoverReportToolboxItemViewModel>().Single().Command.Execute(null); return Task.CompletedTask; });
		return await AppFixture.ViewModelOf<HoverPage, HoverPageViewModel>();
	}

	async Task<(ContentsReportPageViewModel, ContentInventorySheetPageViewModel)> OpenSheetAsync(string claimNo)
	{
		var toolbox = await OpenToolboxAsync(claimNo);
		// The sheet is two taps away: first the toolbox's contents report, then the report's sheet
		// row.
		await AppFixture.OnMain(() => { toolbox.Items.OfType<ContentsReportItemViewModel>().Single().Command.Execute(null); return Task.CompletedTask; });
		var report = await AppFixture.ViewModelOf<ContentsReportPage, ContentsReportPageViewModel>();
		await AppFixture.OnMain(() => { report.Items.OfType<ContentInventorySheetItemViewModel>().Single().Command.Execute(null); return Task.CompletedTask; });
		var sheet = await AppFixture.ViewModelOf<ContentInventorySheetPage, ContentInventorySheetPageViewModel>();
		await AppFixture.WaitFor(() => !string.IsNullOrEmpty(sheet.SaveButtonText), "the sheet to load"); // the loading dialog is up until then
		return (report, sheet);
	}

	/// <summary>Types the item's fields, picks its condition and takes the front photo with the camera.</summary>
	static async Task FillItemAsync(ContentInventorySheetPageViewModel sheet, string name)
	{
		await AppFixture.OnMain(() =>
		{
			(sheet.ItemName, sheet.Quantity, sheet.LocationByRoom, sheet.AgeInYears, sheet.ItemDescription) = (name, "2", "Living room", "5", name + " in fair shape");
			// The condition is picked by its index among the options, while quantity and age were
			// set as text just above.
			sheet.SelectedItemIndex = sheet.ItemConditionOptions.IndexOf("Good");
			sheet.TakePhotoCommand.Execute(ContentInventoryPhotoType.Front);
			return Task.CompletedTask;
		});
		// The photo step either shows the camera page or sets the thumbnail at once. Only in the
		// first case is the page's private click handler invoked by reflection, and the wait then
		// needs both the return to the sheet and a thumbnail.
		await AppFixture.WaitFor(() => HostPlatform.CurrentPage(Shell.Current) is PhotoCapturePage || sheet.FrontPhotoThumbnailData != null, "the camera");
		if (sheet.FrontPhotoThumbnailData == null)
		{
			await AppFixture.OnMain(() =>
			{
				var camera = HostPlatform.CurrentPage(Shell.Current);
				camera.GetType().GetMethod("OnTakePhotoClicked", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(camera, [camera, EventArgs.Empty]);
				return Task.CompletedTask;
			});
			await AppFixture.WaitFor(() => HostPlatform.CurrentPage(Shell.Current) is ContentInventorySheetPage && sheet.FrontPhotoThumbnailData != null, "the front photo");
		}
	}

	JObject ServerClaim(string id)
	{
		// Returns the live row rather than a copy, so a caller's edits change what the server
		// serves. Single throws unless exactly one row has the id.
		lock (app.Store.Gate)
			return app.Store["Claim"].Single(c => (string?)c["Id"] == id);
	}

	List<JObject> ServerRows(string table, string claimId)
	{
		// ClaimId is compared ignoring case, so upper- and lower-case id text match alike.
		lock (app.Store.Gate)
			return app.Store[table].Where(r => string.Equals((string?)r["ClaimId"], claimId, StringComparison.OrdinalIgnoreCase)).ToList();
	}

	JObject[] AddServerRows(string table, string claimId, params JObject[] rows)
	{
		// With fills ClaimId and a fresh Id only where a row lacks them. The same objects are
		// returned, so RemoveServerRows can find them again.
		lock (app.Store.Gate)
			foreach (var row in rows)
				app.Store[table].Add(row.With("ClaimId", claimId).With("Id", Guid.NewGuid().ToString()));
		return rows;
	}

	void RemoveServerRows(string table, JObject[] rows)
	{
		// Rows are matched against the instances AddServerRows put into the table.
		lock (app.Store.Gate)
			app.Store[table].RemoveAll(r => rows.Contains(r));
	}

	static JObject Row(params object[] pairs)
	{
		var row = new JObject();
		// Arguments alternate name and value: Row("ItemName", "Chair", "Quantity", 1) gives
		// {"ItemName":"Chair","Quantity":1}. JToken.FromObject also accepts a JArray, as the log
		// rows use. An odd count throws on the missing value.
		for (var i = 0; i < pairs.Length; i += 2)
			row[(string)pairs[i]] = JToken.FromObject(pairs[i + 1]);
		return row;
	}

	static JObject Item(string name) => Row("ItemName", name, "Quantity", 1, "LocationByRoom", "Office");

	/// <summary>Taps the page's toolbar item bound to the menu item.</summary>
	static Task Tap(MenuItem item) => AppFixture.OnMain(() =>
	{
		var page = HostPlatform.CurrentPage(Shell.Current);
		// The toolbar item is found by the command it shares with the menu item. First throws if
		// the page has no such item, and the assert fails if the item is disabled or its command
		// cannot execute.
		var tool = page.ToolbarItems.First(t => t.Command == item.Command);
		Assert.True(tool.IsEnabled && tool.Command.CanExecute(null));
		tool.Command.Execute(null);
		return Task.CompletedTask;
	});

	#endregion
}

static class RowExtensions
{
	public static JObject With(this JObject row, string name, string value)
	{
		// ??= sets the value only when the indexer returns null, that is, when the row has no such
		// property, so values already in the row win.
		row[name] ??= value;
		return row;
	}
}
