/*
 * End-to-end tests for time, notes and expenses entries, driven through the app's view models on
 * the main thread. OpenCaptureAsync signs in, selects the claim on the map, opens its details and
 * taps the capture toolbar item; FillAsync then sets the form and the submit command runs. Results
 * are read from three places: the server store (ServerEntries), the entries kept on the device
 * (LocalEntriesAsync), and what was printed or posted as notifications. The server store and the
 * device store persist across tests in the collection, so each test tags its descriptions with
 * part of a fresh Guid and matches only its own entries.
 */
using DeviceStandIn;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Details;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// J14: record time, notes and expenses for the selected claim; J15: entries kept offline, listed,
/// edited and deleted on the TNE list, then sent by the TNE sync when the connection returns.
/// </summary>
[Collection(AppCollection.Name)]
public class TneTests(AppFixture app)
{
	/// <summary>
	/// Every test works on this claim: OpenCaptureAsync waits for it on the map, and J15 checks
	/// that the listed records carry it.
	/// </summary>
	const string ClaimNo = "CL-2025-1001";

	[Fact]
	public async Task J14_AnEntryIsPostedAndTheServerHoldsIt()
	{
		// Eight characters of a new Guid keep the description unique across runs, because
		// WaitForServerEntryAsync finds entries by exact description in a store that other tests
		// also fill.
		var description = "Field time " + Guid.NewGuid().ToString("N")[..8];
		var capture = await OpenCaptureAsync();

		await FillAsync(capture, "100", 2.5m, description);
		await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));

		// Polls until the server store holds an entry with exactly this description, then returns
		// that JSON object so its fields can be checked.
		var entry = await WaitForServerEntryAsync(description);
		Assert.Equal(2.5m, (decimal)entry["Hours"]!);
		Assert.Equal("100", (string)entry["WorkCode"]!);
		// A successful submit navigates back, so the location must show the claim details page and
		// no longer contain the capture page.
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("ClaimDetailsPage") && !AppFixture.Location.Contains("CaptureTimeNotes"), "going back after the entry");
	}

	/// <summary>
	/// Each row gives a work code, the value as invariant-culture text (attributes cannot hold a
	/// decimal), a description, and the name of the view-model property that must then carry an
	/// error message.
	/// </summary>
	[Theory]
	[InlineData("100", "30", "Field time on the roof", nameof(CaptureTimeNotesExpenseViewModel.EntryValueInlineError))]
	[InlineData("100", "0.05", "Field time on the roof", nameof(CaptureTimeNotesExpenseViewModel.EntryValueInlineError))]
	[InlineData("100", "1.25", "Field time on the roof", nameof(CaptureTimeNotesExpenseViewModel.EntryValueInlineError))]
	[InlineData("200", "2.5", "", nameof(CaptureTimeNotesExpenseViewModel.EntryValueInlineError))]
	[InlineData("300", "12", "Expenses", nameof(CaptureTimeNotesExpenseViewModel.EntryDescriptionInlineError))]
	public async Task J14_AValueOutOfRangeOrAMissingDescriptionIsRefused(string code, string value, string description, string errorProperty)
	{
		var capture = await OpenCaptureAsync();
		// Taken before the submit so the test can show that the refused entry added nothing to the
		// server.
		var before = ServerEntries().Count;

		await FillAsync(capture, code, decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture), description);
		await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));

		// The error property is looked up by the name from the row, so one test body checks both
		// the value error and the description error.
		var error = (string)typeof(CaptureTimeNotesExpenseViewModel).GetProperty(errorProperty)!.GetValue(capture)!;
		Assert.False(string.IsNullOrEmpty(error));
		// The message must not contain the "Validation_" prefix, so the user is shown readable
		// text rather than that raw form.
		Assert.DoesNotContain("Validation_", error);
		Assert.Equal(before, ServerEntries().Count);
		// A refused entry keeps the user on the capture form.
		Assert.Contains("CaptureTimeNotesExpensePage", AppFixture.Location);
	}

	[Fact]
	public async Task J14_ADuplicateDescriptionShowsTheServersDuplicateError()
	{
		// The same description is posted twice under code 300, first with 12 and then with 14; the
		// second must be refused by the server.
		var description = "Expenses parking " + Guid.NewGuid().ToString("N")[..8];
		var capture = await OpenCaptureAsync();
		await FillAsync(capture, "300", 12m, description);
		await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));
		await WaitForServerEntryAsync(description);
		// Waiting for the navigation back ensures the next OpenCaptureAsync starts from the claim
		// details page.
		await AppFixture.WaitFor(() => !AppFixture.Location.Contains("CaptureTimeNotes"), "going back after the first entry");

		capture = await OpenCaptureAsync();
		await FillAsync(capture, "300", 14m, description);
		// The alert is only observable as printed text, so the console is captured while the
		// second submit runs.
		var printed = await PrintedWhile(() => AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null)));

		Assert.Contains(AppResources.TnEDuplicateEntry, printed);
		Assert.Single(ServerEntries(), e => (string?)e["Description"] == description);
		Assert.Contains("CaptureTimeNotesExpensePage", AppFixture.Location);
	}

	[Fact]
	public async Task J15_OfflineEntriesAreListedEditedDeletedAndSentWhenOnline()
	{
		// Both offline descriptions end in this tag, so LocalEntriesAsync(tag) sees exactly this
		// test's two entries.
		var tag = Guid.NewGuid().ToString("N")[..8];
		var capture = await OpenCaptureAsync();
		try
		{
			// Going offline after the form is open makes the submits below be kept on the device
			// instead of posted.
			await app.SetOnlineAsync(false);
			await FillAsync(capture, "100", 1.5m, "Field time kept " + tag);
			await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));
			capture = await TapCaptureAsync();
			await FillAsync(capture, "200", 40m, "Mileage dropped " + tag);
			await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => AppFixture.Location.Contains("ClaimDetailsPage") && !AppFixture.Location.Contains("CaptureTimeNotes"), "going back after the entry");
			Assert.Equal(2, (await LocalEntriesAsync(tag)).Count);

			// The TNE list on the map: edit the first entry, delete the second.
			await AppFixture.OnMain(() => Shell.Current.GoToAsync("//MapPage"));
			// The list is opened from the map's offline command and filled asynchronously, so the
			// test waits until both tagged records appear.
			var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
			await AppFixture.OnMain(() => map.ShowTneOffLineCommand.ExecuteAsync(null));
			var list = await AppFixture.ViewModelOf<TneViewPage, TneViewViewModel>();
			await AppFixture.WaitFor(() => list.TneRecords.Count(r => r.TneEntry.Description.EndsWith(tag)) == 2, "the entries in the list");
			var kept = list.TneRecords.Single(r => r.TneEntry.Description.StartsWith("Field time kept"));
			Assert.Equal(ClaimNo, kept.ClaimNumber);
			await AppFixture.OnMain(() => { list.EditItemCommand!.Execute(kept); return Task.CompletedTask; });
			capture = await AppFixture.ViewModelOf<CaptureTimeNotesExpensePage, CaptureTimeNotesExpenseViewModel>();
			await AppFixture.WaitFor(() => capture.SelectedActivityCode?.Code == "100" && capture.EntryValue == 1.5m, "the entry in the form");
			await Task.Delay(1000); // the page's own Initialize and Prepare's both fill the form
			await AppFixture.OnMain(() =>
			{
				// The edit also picks another activity: the entry takes its code and its kind of value.
				capture.SelectedActivityCode = capture.SelectableActivityCodes.First(c => c.Code == "300");
				capture.EntryValue = 2m;
				capture.EntryDescription = "Field time kept " + tag;
				return capture.SubmitCommand.ExecuteAsync(null);
			});
			// The list view model is fetched again so the checks use the page shown after the
			// edit.
			list = await AppFixture.ViewModelOf<TneViewPage, TneViewViewModel>();
			// The edited record must keep its description but take code 300 and the amount 2,
			// showing that changing activity also switched the kind of value stored.
			await AppFixture.WaitFor(() => list.TneRecords.Any(r => r.TneEntry.Description == "Field time kept " + tag && r.TneEntry.WorkCode == "300" && r.TneEntry.Amount == 2m), "the edited entry in the list");
			var dropped = list.TneRecords.Single(r => r.TneEntry.Description.StartsWith("Mileage dropped"));
			await AppFixture.OnMain(() => { list.RemoveItemCommand!.Execute(dropped); return Task.CompletedTask; });
			await AppFixture.WaitFor(() => !list.TneRecords.Contains(dropped), "the deleted entry leaving the list");
			// While offline, the deletion happens only on the device, and the server must not have
			// received either entry yet.
			Assert.Single(await LocalEntriesAsync(tag));
			Assert.DoesNotContain(ServerEntries(), e => ((string?)e["Description"])?.EndsWith(tag) == true);
		}
		finally
		{
			// Restored in finally so a failed assertion cannot leave later tests in the collection
			// offline.
			await app.SetOnlineAsync(true);
		}

		// Back online, the TNE sync sends the entry, deletes it here and tells the user.
		var entry = await WaitForServerEntryAsync("Field time kept " + tag);
		// The server holds the edited values, not the ones first entered offline.
		Assert.Equal(("300", 2m), ((string)entry["WorkCode"]!, (decimal)entry["Amount"]!));
		Assert.DoesNotContain(ServerEntries(), e => (string?)e["Description"] == "Mileage dropped " + tag);
		// Polls up to 100 times at 100 ms, about ten seconds, for the sync to remove the local
		// copy after sending it.
		for (var i = 0; i < 100 && (await LocalEntriesAsync(tag)).Count > 0; i++)
			await Task.Delay(100);
		Assert.Empty(await LocalEntriesAsync(tag));
		await AppFixture.WaitFor(() => Posted().Any(n => n.Id == (int)NotificationType.TneSyncNotification && n.Notification.ContentTitle == AppResources.TnESyncSuccess), "the sync notification");
	}

	[Fact]
	public async Task J15_AnOfflineDuplicateIsRefusedAndAnEntryTheServerRefusesStaysListedWithItsError()
	{
		var description = "Expenses tolls " + Guid.NewGuid().ToString("N")[..8];
		var capture = await OpenCaptureAsync();
		await FillAsync(capture, "300", 20m, description);
		await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));
		await WaitForServerEntryAsync(description);
		// Notifications already posted are counted so the failure check below looks only at ones
		// posted after this point.
		var posted = Posted().Count;
		try
		{
			await app.SetOnlineAsync(false);
			capture = await TapCaptureAsync();
			// This offline entry repeats a description the server already has; it is still kept
			// locally.
			await FillAsync(capture, "300", 25m, description);
			await AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null));
			capture = await TapCaptureAsync();
			await FillAsync(capture, "300", 30m, description);
			// The third entry repeats the locally kept one and is refused on the device, with the
			// duplicate alert printed.
			var printed = await PrintedWhile(() => AppFixture.OnMain(() => capture.SubmitCommand.ExecuteAsync(null)));
			Assert.Contains(AppResources.TnEDuplicateEntry, printed);
			// Only the first offline entry, amount 25, remains on the device.
			Assert.Equal(25m, Assert.Single(await LocalEntriesAsync(description)).Amount);
		}
		finally
		{
			await app.SetOnlineAsync(true);
		}

		// Once online, the sync sends the 25 entry, the server refuses it as a duplicate, and a
		// failure notification is posted.
		await AppFixture.WaitFor(() => Posted().Skip(posted).Any(n => n.Notification.ContentTitle == AppResources.TnESyncFailure), "the sync failure notification");
		// The refused entry stays on the device with the server's duplicate message stored as its
		// error.
		Assert.Equal(AppResources.TnEDuplicateEntry, Assert.Single(await LocalEntriesAsync(description)).ErrorMessage);
		await AppFixture.OnMain(() => Shell.Current.GoToAsync("//MapPage"));
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.ShowTneOffLineCommand.ExecuteAsync(null));
		var list = await AppFixture.ViewModelOf<TneViewPage, TneViewViewModel>();
		await AppFixture.WaitFor(() => list.TneRecords.Any(r => r.TneEntry.Description == description), "the refused entry in the list");
		// At least one, not exactly one, because other tests may also leave refused entries in the
		// shared device store.
		Assert.True(list.InvalidEntries >= 1);
		// Deleting the refused entry keeps it from being sent again by later syncs in other tests.
		await AppFixture.OnMain(() => { list.RemoveItemCommand!.Execute(list.TneRecords.Single(r => r.TneEntry.Description == description)); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => list.TneRecords.All(r => r.TneEntry.Description != description), "the refused entry deleted");
	}

	#region Helpers

	/// <summary>Signs in, selects the claim on the map, opens its details and taps the TNE toolbar item.</summary>
	async Task<CaptureTimeNotesExpenseViewModel> OpenCaptureAsync()
	{
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		// Claims load asynchronously after sign-in, and selection below needs this claim in the
		// list.
		await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.ClaimNo == ClaimNo), "the claims on the map");
		await AppFixture.OnMain(async () =>
		{
			// Selecting the claim opens its panel; the details command runs only after the panel
			// is open.
			map.SelectedListItem = map.AllClaims.First(c => c.ClaimNo == ClaimNo);
			await AppFixture.WaitFor(() => map.IsClaimPanelOpen, "the claim panel");
			await map.DetailsCommand.ExecuteAsync(null);
		});
		return await TapCaptureAsync();
	}

	/// <summary>Taps the TNE toolbar item on the claim details page.</summary>
	async Task<CaptureTimeNotesExpenseViewModel> TapCaptureAsync()
	{
		var details = await AppFixture.ViewModelOf<ClaimDetailsPage, ClaimDetailsPageViewModel>();
		// The toolbar item comes from the shared factory, and the test asserts that the details
		// page lists it before running its command.
		var tne = app.Services.GetRequiredService<IMenuItemFactory>().CaptureTneMenuItem;
		await AppFixture.OnMain(() => { Assert.Contains(tne, details.MenuOptions); tne.Command.Execute(null); return Task.CompletedTask; });
		var capture = await AppFixture.ViewModelOf<CaptureTimeNotesExpensePage, CaptureTimeNotesExpenseViewModel>();
		// FillAsync picks a code with First, which would throw if the work codes had not loaded
		// yet.
		await AppFixture.WaitFor(() => capture.SelectableActivityCodes.Count > 0, "the work codes");
		return capture;
	}

	/// <summary>
	/// All fields are set in one main-thread pass, with the transaction date one hour before now.
	/// </summary>
	static Task FillAsync(CaptureTimeNotesExpenseViewModel capture, string code, decimal value, string description) => AppFixture.OnMain(() =>
	{
		capture.SelectedActivityCode = capture.SelectableActivityCodes.First(c => c.Code == code);
		capture.TransactionDate = DateTime.Now.AddHours(-1);
		capture.EntryValue = value;
		capture.EntryDescription = description;
		return Task.CompletedTask;
	});

	/// <summary>The entries kept on the device whose description ends with <paramref name="text"/>.</summary>
	async Task<List<Core.Services.Models.TimeNotesExpenses.TneEntry>> LocalEntriesAsync(string text)
		=> (await app.Services.GetRequiredService<ITneEntryService>().GetAllAsync()).Where(e => e.Description?.EndsWith(text) == true).ToList();

	static List<(int Id, Android.App.Notification Notification)> Posted()
	{
		// The platform list is locked while it is copied, so callers enumerate a snapshot that
		// later posts cannot change.
		lock (Android.App.NotificationManager.Posted)
			return Android.App.NotificationManager.Posted.ToList();
	}

	List<JObject> ServerEntries()
	{
		// Copied under the store's Gate lock so enumeration does not overlap writes to the store.
		lock (app.Store.Gate)
			return app.Store["TneEntry"].ToList();
	}

	async Task<JObject> WaitForServerEntryAsync(string description)
	{
		await AppFixture.WaitFor(() => ServerEntries().Any(e => (string?)e["Description"] == description), "the entry on the server");
		return ServerEntries().First(e => (string?)e["Description"] == description);
	}

	/// <summary>What the app and the platform print while the action runs (the platform prints each alert it shows).</summary>
	static async Task<string> PrintedWhile(Func<Task> action)
	{
		// The previous writer is kept and restored in finally, so console output returns to normal
		// even when the action throws.
		var console = Console.Out;
		var printed = new StringWriter();
		Console.SetOut(new Tee(console, printed));
		try { await action(); }
		finally { Console.SetOut(console); }
		return printed.ToString();
	}

	/// <summary>
	/// Copies every character to both writers; TextWriter's other Write overloads fall back to
	/// these two. Only the capture writer is locked, because the app may print from several threads
	/// at once.
	/// </summary>
	sealed class Tee(TextWriter first, TextWriter second) : TextWriter
	{
		public override System.Text.Encoding Encoding => first.Encoding;
		public override void Write(char value) { first.Write(value); lock (second) second.Write(value); }
		public override void Write(string? value) { first.Write(value); lock (second) second.Write(value); }
	}

	#endregion
}
