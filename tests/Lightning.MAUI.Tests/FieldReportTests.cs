/*
 * Drives the running app through its field report flows and checks the results both in the view
 * models and in the in-memory backend, app.Store, whose tables are lists of JObject rows guarded
 * by app.Store.Gate. Each test opens a claim from the map, walks the report pages by executing
 * their commands on the main thread through AppFixture.OnMain, and polls with AppFixture.WaitFor
 * until a page, a row or a backend change appears. Dialogs are answered ahead of time by queuing
 * values on HostPlatform.Answers, one per prompt, taken in order. WithLiabilityPhotoAsync and
 * WithInspectionRestoredAsync snapshot the backend rows a test touches and put them back in a
 * finally block. The fixed delays sit between steps that the app guards against quick repeats.
 */
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.Host;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Gallery;
using Lightning.MAUI.UI.Pages.Reports;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>J17 field report, J18 its answer pages, J19 rejection details.</summary>
[Collection(AppCollection.Name)]
public class FieldReportTests(AppFixture app)
{
	/// <summary>
	/// Claim ids as they appear in the backend's Claim table; they are matched through Store, which
	/// ignores letter case.
	/// </summary>
	const string PropertyClaim = "c0000000-0000-0000-0000-000000000001";
	const string RejectedClaim = "c0000000-0000-0000-0000-000000000003";
	const string LiabilityClaim = "c0000000-0000-0000-0000-000000000006";

	/// <summary>J17: refused while the form is incomplete, then the complete report is submitted.</summary>
	[Fact]
	public async Task CompleteReportSubmitsAndMarksTheClaimFieldReportComplete()
	{
		// The claim passed in is the live backend row, so reading claim["ClaimStatus"] shows what
		// the app's requests have changed.
		await WithLiabilityPhotoAsync("Store front", async claim =>
		{
			var report = await OpenFieldReportAsync(LiabilityClaim);
			// The first submit runs with the form still unanswered, so it must add the error row
			// and leave the backend status as it was.
			await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => report.Items.OfType<ReportErrorItemViewModel>().Any(), "the error row");
			Assert.Equal(AppResources.SubmissionReportErrorMessage, report.Items.OfType<ReportErrorItemViewModel>().Single().ErrorMessage);
			Assert.Equal("Appointment Made", (string)claim["ClaimStatus"]);

			await FillLiabilityReportAsync(report);
			Assert.Equal(ClaimInputCompletenessStatus.Complete, Form(report).Status);
			// Except compares the row objects themselves, so after the submit only the rows added
			// from here on are left.
			var before = Activity();
			// Each queued true answers one prompt that the full submit raises, in the order they
			// appear.
			HostPlatform.Answers.Enqueue(true);
			HostPlatform.Answers.Enqueue(true);
			await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("MapPage"), "back on the map after the thank-you message");

			// Besides the backend row, the claims service's selected status must also show the new
			// status.
			Assert.Equal(ClaimStatusId.FieldReportComplete, app.Services.GetRequiredService<IClaimsService>().SelectedClaimStatus);
			// The backend rows are changed by the app's requests, so they are read under the same
			// lock that those changes take.
			lock (app.Store.Gate)
			{
				Assert.Equal("Field Report Complete", (string)claim["ClaimStatus"]);
				Assert.Contains(Activity().Except(before), l => Store(l["ClaimId"], LiabilityClaim) && l.ToString().Contains("Full Report"));
			}
			var data = app.Services.GetRequiredService<IInspectionDataManagerService>();
			// After a full submit, the local data manager must hold no completed input result for
			// this claim.
			Assert.DoesNotContain(data.ClaimInputResults, r => r.ClaimId == Guid.Parse(LiabilityClaim) && r.Complete);
		});
	}

	/// <summary>J17 (FTE users): a partial submit with no report picked shows why; with the photo sheet picked it sends that report alone and leaves the claim's status.</summary>
	[Fact]
	public async Task PartialSubmitSendsOnlyThePickedReport()
	{
		await WithLiabilityPhotoAsync("Store front", async claim =>
		{
			var report = await OpenFieldReportAsync(LiabilityClaim);
			// Turning on partial submission brings up the list of reports that can be picked,
			// PartialReportItems.
			await AppFixture.OnMain(() => { report.Items.OfType<PartialSubmissionItemViewModel>().Single().IsPartialSubmissionToggled = true; return Task.CompletedTask; });
			// With no report picked, the submit shows why in the list.
			await AppFixture.OnMain(() => { report.SubmitPartialReportCommand.Execute(null); return Task.CompletedTask; });
			// With no report picked, the only effect is the partial error row in the list; nothing
			// is queued to answer a prompt.
			await AppFixture.WaitFor(() => report.Items.OfType<ReportErrorItemViewModel>().Any(e => e.ErrorMessage == AppResources.PartialSubmissionReportErrorMessage), "the partial submit's error row");
			await AppFixture.OnMain(() => { report.PartialReportItems.Single(r => r.ReportDescription == AppResources.PhotoSheet).IsPartialReportToggled = true; return Task.CompletedTask; });
			var before = Activity();
			// One answer, for the confirmation the partial submit asks for.
			HostPlatform.Answers.Enqueue(true);
			await AppFixture.OnMain(() => { report.SubmitPartialReportCommand.Execute(null); return Task.CompletedTask; });
			// Polls until the backend logs a "Partial Report" entry for this claim, since the send
			// ends after the command returns.
			await AppFixture.WaitFor(() => Activity().Except(before).Any(l => Store(l["ClaimId"], LiabilityClaim) && l.ToString().Contains("Partial Report")),
				"the partial report on the backend");
			lock (app.Store.Gate)
			{
				// Assert.Single fails if the partial submit logged more than one row for this
				// claim, so only the photo sheet builder may have been sent; the status stays
				// "Appointment Made".
				Assert.Equal("PhotosheetReportBuilder", (string?)Assert.Single(Activity().Except(before), l => Store(l["ClaimId"], LiabilityClaim))["ReportName"]);
				Assert.Equal("Appointment Made", (string)claim["ClaimStatus"]);
			}
		});
	}

	/// <summary>J17: a photo without a caption stops the submit, and "revisit captions" opens the gallery.</summary>
	[Fact]
	public async Task UncaptionedPhotoStopsTheSubmitAndOpensTheGallery()
	{
		// A null caption stores the photo with no Description.
		await WithLiabilityPhotoAsync(null, async claim =>
		{
			var report = await OpenFieldReportAsync(LiabilityClaim);
			await FillLiabilityReportAsync(report);
			// The queued true answers the prompt about the uncaptioned photo, and the gallery page
			// must open in place of a submit.
			HostPlatform.Answers.Enqueue(true);
			await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));
			await AppFixture.ViewModelOf<ClaimGalleryPage, ClaimGalleryPageViewModel>();
			lock (app.Store.Gate)
				Assert.Equal("Appointment Made", (string)claim["ClaimStatus"]);
			// Clears the claim input results filled in above, on the main thread, with false as
			// its argument.
			await AppFixture.OnMain(() => app.Services.GetRequiredService<IInspectionService>().ClearClaimInputResultsFromClaim(false));
		});
	}

	/// <summary>J18: an answer page refuses an empty answer; a given one goes through SQLite and the sync to the backend.</summary>
	[Fact]
	public async Task TextAnswerIsRefusedWhenEmptyAndSyncedToTheBackend()
	{
		// Any answer rows that the sync adds to the backend tables are put back as they were once
		// the body ends.
		await WithInspectionRestoredAsync(async () =>
		{
			var report = await OpenFieldReportAsync(PropertyClaim);
			// The form row's command opens the report's first select page, where TapAsync picks an
			// option.
			await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
			await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Adjuster Notes");
			var text = await AppFixture.ViewModelOf<TextPage, TextPageViewModel>();
			// The note is set only after the page reports that it has loaded its stored answer.
			await AppFixture.WaitFor(() => text.IsInitialized, "the page's answer");

			// A note of blanks alone counts as empty, so CanComplete must stay false.
			await AppFixture.OnMain(() => { text.Note = "   "; return Task.CompletedTask; });
			Assert.False(text.CanComplete);
			// The Guid makes the note unique, so the backend search below can only match the row
			// this run wrote.
			var note = "Roof checked " + Guid.NewGuid();
			await AppFixture.OnMain(() => { text.Note = note; return text.CompleteOrContinueCommand.ExecuteAsync(null); });
			await AppFixture.ViewModelOf<MandatorySelectPage, MandatorySelectPageViewModel>();
			// Passes once the sync has stored the note as a completed ClaimInputResult.
			await AppFixture.WaitFor(() => { lock (app.Store.Gate) return app.Store["ClaimInputResult"].Any(r => (string)r["Result"] == note && (bool?)r["Complete"] == true); },
				"the answer on the backend");
		});
	}

	/// <summary>J18: an area added through the title prompt (a blank or repeated title is asked again) reaches the backend, and removing it removes it there.</summary>
	[Fact]
	public async Task AddedAreaIsSyncedAndRemovedAndBlankOrRepeatedTitlesAreAskedAgain()
	{
		// Not wrapped in WithInspectionRestoredAsync: the area is removed again through the app at
		// the end, which also removes its backend row.
		var report = await OpenFieldReportAsync(PropertyClaim);
		await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Areas Inspected");
		var areas = await AppFixture.ViewModelOf<MandatorySelectAddPage, MandatorySelectAddPageViewModel>();
		// The first four characters of a new Guid make a per-run title, for example "Kitchen
		// 3f2a".
		var name = "Kitchen " + Guid.NewGuid().ToString()[..4];
		// True while a ClaimFormInput row with this exact name is on the backend.
		bool OnServer() { lock (app.Store.Gate) return app.Store["ClaimFormInput"].Any(r => (string?)r["Name"] == name); }

		// The blank first answer must be refused and the title asked for again, which then takes
		// the name.
		HostPlatform.Answers.Enqueue("  ");
		HostPlatform.Answers.Enqueue(name);
		await AppFixture.OnMain(() => { areas.AddItemCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => areas.Items.Any(i => i.Option.OptionText == name), "the new area");
		await AppFixture.WaitFor(OnServer, "the new area on the backend");

		// The same title in upper case with spaces on both sides; the app trims it and compares
		// without case, finds it repeated and asks again, and with no answer left in the queue
		// that prompt is dismissed.
		HostPlatform.Answers.Enqueue(" " + name.ToUpperInvariant() + " ");
		await AppFixture.OnMain(() => { areas.AddItemCommand.Execute(null); return Task.CompletedTask; });
		// An empty queue shows that the app has taken the repeated title from the prompt.
		await AppFixture.WaitFor(() => HostPlatform.Answers.IsEmpty, "the repeated title asked");
		// Gives the app time to finish handling the repeated title, so Single below fails if a
		// second area with that title was added.
		await Task.Delay(500);
		// Trimmed, case-insensitive search, so an area added under the repeated title would also
		// be counted; added areas carry a RemoveItemViewModel.
		var added = (RemoveItemViewModel)areas.Items.Single(i => i.Option.OptionText.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));
		await AppFixture.OnMain(() => { added.RemoveCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => !areas.Items.Any(i => i.Option.OptionText == name), "the area removed");
		// Removal must reach the backend as well, checked by polling OnServer.
		await AppFixture.WaitFor(() => !OnServer(), "the area removed on the backend");
	}

	/// <summary>J18: a structure picked from the add list reaches the backend; a rename asks again for a blank name; removing asks first.</summary>
	[Fact]
	public async Task PickedStructureIsRenamedAndRemovedOnTheBackend()
	{
		var report = await OpenFieldReportAsync(PropertyClaim);
		await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Other Structures");
		var structures = await AppFixture.ViewModelOf<MultiSelectAddPage, MultiSelectAddPageViewModel>();
		// Both the addable list (AllItems) and the current rows (Items) load asynchronously, so
		// both are awaited.
		await AppFixture.WaitFor(() => structures.AllItems?.Any(i => i.Name == "Shed") == true && structures.Items != null, "the addable structures");
		// The option ids present before the add let the new row be found as the one id not in this
		// list.
		var before = structures.Items.Select(i => i.Option.Id).ToList();
		// The add picker's SelectedIndexChanged hands the picked entry to AddItem.
		await AppFixture.OnMain(() => structures.AddItem(structures.AllItems.First(i => i.Name == "Shed")));
		await AppFixture.WaitFor(() => structures.Items.Any(i => !before.Contains(i.Option.Id)), "the picked structure");
		// A picked structure appears as an EditItemViewModel, which carries the rename and remove
		// commands used below.
		var shed = (EditItemViewModel)structures.Items.Single(i => !before.Contains(i.Option.Id));
		// The shed's damage level, picked and completed, goes back to the structures.
		await Task.Delay(800);
		// Tapping the shed opens its damage levels on a single select page.
		await AppFixture.OnMain(() => structures.ItemTappedCommand.ExecuteAsync(shed));
		var damage = await AppFixture.ViewModelOf<SingleSelectPage, SingleSelectPageViewModel>();
		await AppFixture.WaitFor(() => damage.Items?.Any() == true, "the damage levels");
		// Selecting "Minor" and completing must return to this same structures view model
		// instance, checked next by reference.
		await AppFixture.OnMain(() => { damage.ItemSelectedCommand.Execute(damage.Items.First(i => i.Option.OptionText == "Minor")); return damage.CompleteOrContinueCommand.ExecuteAsync(null); });
		await AppFixture.WaitFor(() => HostPlatform.CurrentPage(Shell.Current).BindingContext == structures, "the structures again");
		var name = "Shed " + Guid.NewGuid().ToString()[..4];
		bool OnServer() { lock (app.Store.Gate) return app.Store["ClaimFormInput"].Any(r => (string?)r["Name"] == name); }

		// A blank name is refused and asked for again; the second answer is the real name.
		HostPlatform.Answers.Enqueue(" ");
		HostPlatform.Answers.Enqueue(name);
		await AppFixture.OnMain(() => { shed.EditCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.WaitFor(OnServer, "the new name on the backend");
		// Removal asks for confirmation first; the queued true confirms it.
		HostPlatform.Answers.Enqueue(true);
		await AppFixture.OnMain(() => { shed.RemoveCommand.Execute(null); return Task.CompletedTask; });
		// The shed must leave the local list and its backend row must go too.
		await AppFixture.WaitFor(() => !structures.Items.Contains(shed) && !OnServer(), "the structure removed here and on the backend");
	}

	/// <summary>J18: the inches entry caps a foot or more at 11.9, clears what is not a number and lets "0." go on below one inch; the length is kept as "feet,inches".</summary>
	[Fact]
	public async Task LengthCapsInchesBelowAFootAndIsKeptAsFeetAndInches()
	{
		await WithInspectionRestoredAsync(async () =>
		{
			var report = await OpenFieldReportAsync(PropertyClaim);
			await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
			await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Areas Inspected");
			var areas = await AppFixture.ViewModelOf<MandatorySelectAddPage, MandatorySelectAddPageViewModel>();
			var name = "Hall " + Guid.NewGuid().ToString()[..4];
			// The queued title answers the prompt that adding an area shows.
			HostPlatform.Answers.Enqueue(name);
			await AppFixture.OnMain(() => { areas.AddItemCommand.Execute(null); return Task.CompletedTask; });
			await TapAsync<MandatorySelectAddPage, MandatorySelectAddPageViewModel>(name);
			await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Damage");
			var damage = await AppFixture.ViewModelOf<MultiSelectPage, MultiSelectPageViewModel>();
			await AppFixture.WaitFor(() => damage.Items?.Any() == true, "the damaged elements");
			// The Ceiling element is checked, then tapped after the delay so the tap is not taken
			// for a repeat of the toggle.
			await AppFixture.OnMain(async () =>
			{
				((MultiSelectItemViewModel)damage.Items.First(i => i.Option.OptionText == "Ceiling")).ToggleSelectedCommand.Execute(null);
				await Task.Delay(800);
				await damage.ItemTappedCommand.ExecuteAsync(damage.Items.First(i => i.Option.OptionText == "Ceiling"));
			});
			var length = await AppFixture.ViewModelOf<LengthPage, LengthPageViewModel>();
			await AppFixture.WaitFor(() => length.IsInitialized, "the length page");
			// The page's Entry controls in visual tree order; here entries[0] holds feet and
			// entries[1] holds inches.
			var entries = await AppFixture.OnMain(() => Task.FromResult(HostPlatform.CurrentPage(Shell.Current).GetVisualTreeDescendants().OfType<Entry>().ToList()));

			// Text that is not a number is cleared at once, leaving "" and nothing to complete.
			await AppFixture.OnMain(() => { entries[1].Text = "abc"; return Task.CompletedTask; });
			Assert.Equal("", entries[1].Text);
			Assert.False(length.CanComplete);
			// "0." is kept as typed, so a value below one inch can still be entered.
			await AppFixture.OnMain(() => { entries[1].Text = "0."; return Task.CompletedTask; });
			Assert.Equal("0.", entries[1].Text);
			// With 6 feet, the 15 typed for inches is capped, giving 6 feet and 11.9 inches.
			await AppFixture.OnMain(() => { entries[0].Text = "6"; entries[1].Text = "15"; return Task.CompletedTask; });
			Assert.Equal((6d, 11.9), (length.Feet, length.Inches));
			await AppFixture.OnMain(() => length.CompleteOrContinueCommand.ExecuteAsync(null));
			// The length is stored as "feet,inches": 6 and 11.9 become "6,11.9".
			await AppFixture.WaitFor(() => { lock (app.Store.Gate) return app.Store["ClaimInputResult"].Any(r => (string?)r["Result"] == "6,11.9" && (bool?)r["Complete"] == true); },
				"the length on the backend");
		});
	}

	/// <summary>J18: a measured or dated answer refuses an empty value where the page has that rule, reaches the backend, and "complete" goes back.</summary>
	[Theory]
	[InlineData("Area", "120.5")]
	[InlineData("Dimension", "12,6;10,0")]
	[InlineData("DateTime", "2026-03-14T09:30:00.0000000")]
	public async Task EnteredAnswerIsSyncedAndCompleteGoesBack(string page, string result)
	{
		await WithInspectionRestoredAsync(async () =>
		{
			// Each page is reached along its own path: a room's damaged element, a room option, or
			// a property option.
			BaseReportPageViewModel answer = page switch
			{
				"Area" => await OpenDamageAsync<AreaPage, AreaPageViewModel>("Walls"),
				"Dimension" => await OpenRoomAsync<DimensionPage, DimensionPageViewModel>("Dimensions"),
				_ => await OpenPropertyAsync<DateTimePage, DateTimePageViewModel>("Inspection Date"),
			};
			await AppFixture.WaitFor(() => answer.IsInitialized, "the page's answer");
			await AppFixture.OnMain(() =>
			{
				// Area: zero square feet is refused, then 120.5 is stored as "120.5".
				if (answer is AreaPageViewModel area)
				{
					area.SquareFeet = 0;
					Assert.False(area.CanComplete);
					area.SquareFeet = 120.5;
				}
				else if (answer is DimensionPageViewModel dimension)
				{
					// Dimension starts out unable to complete; 12 ft 6 in wide and 10 ft long
					// (inches left at zero) are stored as "12,6;10,0", width before length, each
					// as "feet,inches".
					Assert.False(dimension.CanComplete);
					(dimension.WidthFeet, dimension.WidthInches, dimension.LengthFeet) = (12, 6, 10);
				}
				else
					((DateTimePageViewModel)answer).DateTime = new DateTime(2026, 3, 14, 9, 30, 0);
				// Every branch ends by completing the page, which must return to the select page
				// it came from.
				return answer.CompleteOrContinueCommand.ExecuteAsync(null);
			});
			// Area pages return to the damaged elements' multi select page; the others return to a
			// mandatory select page.
			await AppFixture.WaitFor(() => HostPlatform.CurrentPage(Shell.Current).BindingContext is MandatorySelectPageViewModel or MultiSelectPageViewModel, "back on the select page");
			// Results copies the backend rows under the lock, so the search runs outside it.
			await AppFixture.WaitFor(() => Results().Any(r => (string?)r["Result"] == result && (bool?)r["Complete"] == true), "the answer on the backend");
		});
	}

	/// <summary>J18: a picked option (a single choice refused while none is picked) reaches the backend and its page opens.</summary>
	[Theory]
	[InlineData("SingleSelect", "f4000000-0000-0000-0000-000000000009")]
	[InlineData("MultiSelect", "f4000000-0000-0000-0000-000000000022")]
	[InlineData("MandatorySelect", "f4000000-0000-0000-0000-000000000016")]
	public async Task PickedOptionIsSyncedAndItsPageOpens(string page, string option)
	{
		// Every case ends with the option's id on the backend, matched without regard to case.
		await WithInspectionRestoredAsync(async () =>
		{
			switch (page)
			{
				case "SingleSelect":
					var single = await OpenPropertyAsync<SingleSelectPage, SingleSelectPageViewModel>("Cause of Loss");
					await AppFixture.WaitFor(() => single.Items?.Any() == true, "the options");
					// No option picked yet, so the single choice cannot complete.
					Assert.False(single.CanComplete);
					// Selecting "Water" alone, with no complete command, moves on to a text page.
					await AppFixture.OnMain(() => { single.ItemSelectedCommand.Execute(single.Items.First(i => i.Option.OptionText == "Water")); return Task.CompletedTask; });
					await AppFixture.ViewModelOf<TextPage, TextPageViewModel>();
					break;
				case "MultiSelect":
					// Walls is checked in a new room's damaged elements; completing then opens its
					// area page.
					var damage = await CheckDamageAsync("Walls");
					await AppFixture.OnMain(() => damage.CompleteOrContinueCommand.ExecuteAsync(null));
					await AppFixture.ViewModelOf<AreaPage, AreaPageViewModel>();
					break;
				default:
					// Adding the room and tapping "Flooring" is the whole pick here; nothing is
					// answered on the Flooring page.
					await OpenRoomAsync<SingleSelectPage, SingleSelectPageViewModel>("Flooring");
					break;
			}
			await AppFixture.WaitFor(() => Results().Any(r => Store(r["FormOptionId"]!, option)), "the option on the backend");
		});
	}

	/// <summary>J19: the reject reason and notes; "Make edits" opens the field report.</summary>
	[Fact]
	public async Task RejectionDetailsShowTheReasonAndMakeEditsOpensTheReport()
	{
		// The rejected claim's field report button opens the rejection details page first.
		await SelectClaimAsync(RejectedClaim, map => map.OpenFieldReportPageCommand.ExecuteAsync(null));
		var rejection = await AppFixture.ViewModelOf<RejectionDetailsPage, RejectionDetailsPageViewModel>();
		Assert.Equal("MISSING_PHOTOS", rejection.RejectCode);
		Assert.StartsWith("Please add photos", rejection.RejectDescription);

		// "Make edits" must lead to the field report page itself.
		await AppFixture.OnMain(() => { rejection.MakeEditsCommand.Execute(null); return Task.CompletedTask; });
		await AppFixture.ViewModelOf<FieldReportPage, FieldReportPageViewModel>();
	}

	/// <summary>J17/J19: a dismissed resubmit sheet sends nothing and leaves Submit ready; Confirm and Submit then sends the report.</summary>
	[Fact]
	public async Task DismissedResubmitSheetSendsNothingAndConfirmAndSubmitSends()
	{
		await WithLiabilityPhotoAsync("Store front", async claim =>
		{
			// Marks the backend claim rejected, with a status id and a first report date, so that
			// opening its report goes through the rejection details page; WithLiabilityPhotoAsync
			// restores these fields afterwards.
			lock (app.Store.Gate)
				(claim["ClaimStatus"], claim["StatusId"], claim["FirstReportDate"]) = ("Rejected", "00000000-0000-0000-0000-000000000050", "2025-03-05T16:00:00Z");
			await SelectClaimAsync(LiabilityClaim, map => map.OpenFieldReportPageCommand.ExecuteAsync(null));
			var rejection = await AppFixture.ViewModelOf<RejectionDetailsPage, RejectionDetailsPageViewModel>();
			await AppFixture.OnMain(() => { rejection.MakeEditsCommand.Execute(null); return Task.CompletedTask; });
			var report = await FieldReportShownAsync();
			await FillLiabilityReportAsync(report);
			var before = Activity();

			// No answer queued: the user dismisses the sheet.
			await AppFixture.OnMain(() => { report.SubmitCommand.Execute(null); return Task.CompletedTask; });
			// Submit becomes able to run again once the dismissed sheet has been handled.
			await AppFixture.WaitFor(() => report.SubmitCommand.CanExecute(null), "Submit ready again");
			// HostPlatform.Shown records each dialog shown; the last one must be the resubmit
			// sheet with its confirmation text.
			lock (HostPlatform.Shown)
				Assert.StartsWith($"action sheet '{AppResources.ResubmitReportConfirmation}'", HostPlatform.Shown.Last());
			// The list equality compares the same row objects, so any activity row added by the
			// dismissed sheet would fail it.
			Assert.Equal(before, Activity());

			// The first answer picks "Confirm and Submit" on the sheet; the true answers the next
			// prompt.
			HostPlatform.Answers.Enqueue(AppResources.ConfirmAndSubmit);
			HostPlatform.Answers.Enqueue(true);
			await AppFixture.OnMain(() => report.SubmitCommand.ExecuteAsync(null));
			await AppFixture.WaitFor(() => AppFixture.Location.EndsWith("MapPage"), "back on the map after the thank-you message");
			lock (app.Store.Gate)
				Assert.Contains(Activity().Except(before), l => Store(l["ClaimId"], LiabilityClaim) && l.ToString().Contains("Full Report"));
		});
	}

	#region Helpers

	/// <summary>The backend's claim input results now.</summary>
	List<JObject> Results()
	{
		// ToList copies the row list under the lock, so callers can enumerate it while the app
		// keeps writing.
		lock (app.Store.Gate)
			return app.Store["ClaimInputResult"].ToList();
	}

	/// <summary>Runs <paramref name="act"/>, then puts the backend's inspection rows back as they were.</summary>
	async Task WithInspectionRestoredAsync(Func<Task> act)
	{
		// The backend tables that answering report pages writes to.
		var tables = new[] { "ClaimFormInput", "ClaimInputResult", "ClaimResult" };
		List<JObject>[] saved;
		lock (app.Store.Gate)
			saved = tables.Select(t => app.Store[t].Select(r => (JObject)r.DeepClone()).ToList()).ToArray();
		try
		{
			await act();
		}
		finally
		{
			// Waits for syncs still under way when act ends, so they land before the restore and
			// not after it.
			await Task.Delay(1500);
			lock (app.Store.Gate)
				for (var i = 0; i < tables.Length; i++)
				{
					// The table lists are refilled in place rather than replaced, so the backend
					// keeps using the same list objects.
					app.Store[tables[i]].Clear();
					app.Store[tables[i]].AddRange(saved[i]);
				}
		}
	}

	/// <summary>Opens the claim's property report and taps <paramref name="option"/> on its first page.</summary>
	async Task<TViewModel> OpenPropertyAsync<TPage, TViewModel>(string option) where TPage : Page where TViewModel : BaseReportPageViewModel
	{
		// Always the property claim; the form's first page is a mandatory select page.
		var report = await OpenFieldReportAsync(PropertyClaim);
		await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>(option);
		return await AppFixture.ViewModelOf<TPage, TViewModel>();
	}

	/// <summary>Adds a room under "Areas Inspected", opens it and taps <paramref name="option"/> there.</summary>
	async Task<TViewModel> OpenRoomAsync<TPage, TViewModel>(string option) where TPage : Page where TViewModel : BaseReportPageViewModel
	{
		var areas = await OpenPropertyAsync<MandatorySelectAddPage, MandatorySelectAddPageViewModel>("Areas Inspected");
		// Four Guid characters make the room name unique per call, for example "Den 3f2a".
		var name = "Den " + Guid.NewGuid().ToString()[..4];
		HostPlatform.Answers.Enqueue(name);
		await AppFixture.OnMain(() => { areas.AddItemCommand.Execute(null); return Task.CompletedTask; });
		await TapAsync<MandatorySelectAddPage, MandatorySelectAddPageViewModel>(name);
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>(option);
		return await AppFixture.ViewModelOf<TPage, TViewModel>();
	}

	/// <summary>Opens a new room's damaged elements and checks <paramref name="element"/>.</summary>
	async Task<MultiSelectPageViewModel> CheckDamageAsync(string element)
	{
		var damage = await OpenRoomAsync<MultiSelectPage, MultiSelectPageViewModel>("Damage");
		await AppFixture.WaitFor(() => damage.Items?.Any() == true, "the damaged elements");
		// The toggle and the delay run inside one main thread call, so the selection settles
		// before the page is returned.
		await AppFixture.OnMain(async () =>
		{
			((MultiSelectItemViewModel)damage.Items.First(i => i.Option.OptionText == element)).ToggleSelectedCommand.Execute(null);
			await Task.Delay(800);
		});
		return damage;
	}

	/// <summary>Checks <paramref name="element"/> among a new room's damaged elements and opens its page.</summary>
	async Task<TViewModel> OpenDamageAsync<TPage, TViewModel>(string element) where TPage : Page where TViewModel : BaseReportPageViewModel
	{
		var damage = await CheckDamageAsync(element);
		// Tapping the checked element opens its own page, whose type the caller gives.
		await AppFixture.OnMain(() => damage.ItemTappedCommand.ExecuteAsync(damage.Items.First(i => i.Option.OptionText == element)));
		return await AppFixture.ViewModelOf<TPage, TViewModel>();
	}

	/// <summary>Gives claim 6 an estimate and one photo (with the caption given) in place of its area's photos on the backend, runs <paramref name="act"/>, then restores the claim and removes the area's photos.</summary>
	async Task WithLiabilityPhotoAsync(string? caption, Func<JObject, Task> act)
	{
		// The media category id whose photos are replaced while act runs.
		const string area = "ca000000-0000-0000-0000-000000000006";
		var claim = ServerClaim(LiabilityClaim);
		// A deep clone, so the restore below is unaffected by the app's changes to the live row.
		var saved = (JObject)claim.DeepClone();
		// Activity rows present now; any row not in this list is removed in the finally block.
		var activity = Activity();
		lock (app.Store.Gate)
		{
			// An estimate of 4000.0 with an update time of now is written into the live claim row.
			claim["GrossInitialEstimate"] = 4000.0;
			claim["LastGIEUpdatedDate"] = DateTime.UtcNow;
			// Existing photos of the category are removed first, so the single photo below is the
			// only one.
			app.Store["MediaAssets"].RemoveAll(a => (string)a["ClaimAssetCategoryId"]! == area);
			// Description holds the caption; a null caption gives an uncaptioned photo.
			app.Store["MediaAssets"].Add(new JObject { ["Id"] = Guid.NewGuid(), ["ClaimAssetCategoryId"] = area, ["FileName"] = "front.jpg",
				["Type"] = "jpg", ["Description"] = caption, ["Order"] = 1, ["AdjusterAlias"] = "jadams" });
		}
		try
		{
			await act(claim);
		}
		finally
		{
			lock (app.Store.Gate)
			{
				// ReplaceAll refills the same JObject with the saved properties, so anything
				// holding the row sees the restored values.
				claim.ReplaceAll(saved.Properties());
				app.Store["MediaAssets"].RemoveAll(a => (string)a["ClaimAssetCategoryId"]! == area);
				// Contains compares row objects, so only rows logged during act are removed.
				app.Store["ActivityLog"].RemoveAll(l => !activity.Contains(l));
			}
		}
	}

	/// <summary>
	/// Single throws unless the report lists exactly one form row.
	/// </summary>
	static FormItemViewModel Form(FieldReportPageViewModel report) => report.Items.OfType<FormItemViewModel>().Single();

	/// <summary>
	/// Returns the live backend row, not a copy; First throws if no claim has this id.
	/// </summary>
	JObject ServerClaim(string id)
	{
		lock (app.Store.Gate)
			return app.Store["Claim"].First(c => (string)c["Id"]! == id);
	}

	/// <summary>The backend's activity log rows now (the rows themselves, to tell the ones a submit adds).</summary>
	List<JObject> Activity()
	{
		lock (app.Store.Gate)
			return app.Store["ActivityLog"].ToList();
	}

	/// <summary>
	/// Compares a token's string value with an id, ignoring letter case.
	/// </summary>
	static bool Store(JToken value, string id) => string.Equals((string)value!, id, StringComparison.OrdinalIgnoreCase);

	/// <summary>Answers the Liability report through its pages: a note, a date and "No" injuries, then back to the report.</summary>
	static async Task FillLiabilityReportAsync(FieldReportPageViewModel report)
	{
		// Each TapAsync below waits for the select page the previous step returned to.
		await AppFixture.OnMain(() => { Form(report).Command.Execute(null); return Task.CompletedTask; });
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Incident Description");
		var text = await AppFixture.ViewModelOf<TextPage, TextPageViewModel>();
		await AppFixture.OnMain(() => { text.Note = "Customer slipped near the gate."; return text.CompleteOrContinueCommand.ExecuteAsync(null); });
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Incident Date");
		var date = await AppFixture.ViewModelOf<DateTimePage, DateTimePageViewModel>();
		// The date page is completed with the value it opened with.
		await AppFixture.OnMain(() => date.CompleteOrContinueCommand.ExecuteAsync(null));
		await TapAsync<MandatorySelectPage, MandatorySelectPageViewModel>("Injuries Reported");
		var single = await AppFixture.ViewModelOf<SingleSelectPage, SingleSelectPageViewModel>();
		await AppFixture.WaitFor(() => single.Items?.Any() == true, "the options");
		await AppFixture.OnMain(async () =>
		{
			single.ItemSelectedCommand.Execute(single.Items.First(i => i.Option.OptionText == "No"));
			// A short pause between selecting "No" and completing the page.
			await Task.Delay(300);
			await single.CompleteOrContinueCommand.ExecuteAsync(null);
		});
		await AppFixture.ViewModelOf<MandatorySelectPage, MandatorySelectPageViewModel>();
		// Going back one level from the form's select page returns to the field report page.
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		await AppFixture.ViewModelOf<FieldReportPage, FieldReportPageViewModel>();
		// The form's status is recomputed after navigation, so it is polled until Complete.
		await AppFixture.WaitFor(() => Form(report).Status == ClaimInputCompletenessStatus.Complete, "the form complete");
	}

	/// <summary>Taps the option row on a select page, as the user does (after the double-tap guard).</summary>
	static async Task TapAsync<TPage, TViewModel>(string option) where TPage : Page where TViewModel : MandatorySelectPageViewModel
	{
		var page = await AppFixture.ViewModelOf<TPage, TViewModel>();
		// The row is matched by its option text, which must already be in Items.
		await AppFixture.WaitFor(() => page.Items?.Any(i => i.Option.OptionText == option) == true, option);
		// Waits out the page's double-tap guard, which would otherwise drop this tap.
		await Task.Delay(800);
		await AppFixture.OnMain(() => page.ItemTappedCommand.ExecuteAsync(page.Items.First(i => i.Option.OptionText == option)));
	}

	/// <summary>Signs in, refreshes the claims list, taps the claim's pin and runs <paramref name="act"/> on the map.</summary>
	async Task SelectClaimAsync(string claimId, Func<MapViewModel, Task> act)
	{
		// Sign-in lands on the map page, whose view model is taken next.
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.RefreshClaimsCommand.ExecuteAsync(null));
		// The refresh loads asynchronously, so the claim is polled for before its pin is opened.
		await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.Id == Guid.Parse(claimId)), "the claim on the map");
		await AppFixture.OnMain(async () =>
		{
			// The panel is opened and act runs in the same main thread call, so act sees the panel
			// for this claim.
			await map.OpenClaimPanel(map.AllClaims.First(c => c.Id == Guid.Parse(claimId)));
			await act(map);
		});
	}

	/// <summary>Selects the claim and opens its field report from the claim panel.</summary>
	async Task<FieldReportPageViewModel> OpenFieldReportAsync(string claimId)
	{
		// The claim panel's field report command opens the report page for the selected claim.
		await SelectClaimAsync(claimId, map => map.OpenFieldReportPageCommand.ExecuteAsync(null));
		return await FieldReportShownAsync();
	}

	/// <summary>The field report page the user sees, once its forms and gallery row have loaded.</summary>
	static async Task<FieldReportPageViewModel> FieldReportShownAsync()
	{
		var report = await AppFixture.ViewModelOf<FieldReportPage, FieldReportPageViewModel>();
		// The menu rows appear once the forms and the gallery row have loaded.
		await AppFixture.WaitFor(() => report.Items.OfType<FieldReportMenuItemViewModel>().Any(), "the forms and the gallery row");
		// A further second after the rows appear, before the report is handed to the caller.
		await Task.Delay(1000);
		return report;
	}

	#endregion
}
