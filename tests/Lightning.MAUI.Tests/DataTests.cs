/*
 * Exercises the data layer on throwaway SQLite files: one repository's create, update, query and
 * delete cycle, the database worker's per-user open and wipe, the synchronizers' merge rules
 * between a local repository and a server client, and the report completeness calculator. Local
 * repositories are built directly and initialized on a fresh file from TempDb, while the worker,
 * the synchronizers and the real clients come from the shared AppFixture's service provider.
 * Server sides are replaced by in-memory classes that keep their items in lists. The calculator
 * reads its data through a DispatchProxy that answers only three property getters.
 */
using Lightning.Core.Repositories;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Synchronizers;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// Issue 4, the data layer: repositories on a real SQLite file, the per-user database, the
/// synchronizers' rules and the report completeness.
/// </summary>
[Collection(AppCollection.Name)]
public class DataTests(AppFixture app)
{
	/// <summary>
	/// Each call gives a distinct path in the temp directory, because the "N" format writes the
	/// Guid as 32 hex digits with no hyphens, so no two tests share a database file; nothing here
	/// deletes these files afterwards.
	/// </summary>
	static string TempDb() => Path.Combine(Path.GetTempPath(), "lightning-test-" + Guid.NewGuid().ToString("N") + ".db3");

	[Fact]
	public async Task RepositoryInsertsUpdatesQueriesAndDeletesRows()
	{
		var repository = new MediaRepository();
		// Any use before Initialize is expected to throw RepositoryUninitializedException, so
		// Initialize must come first on every repository built by hand in these tests.
		await Assert.ThrowsAsync<RepositoryUninitializedException>(() => repository.GetAllAsync());
		await repository.Initialize(TempDb());
		var category = Guid.NewGuid();
		// Three assets share one category, with Order 1, 2 and 3 and file names p1.jpg to p3.jpg;
		// Order gives the later assertion a stable sort, since the order of rows from the query is
		// not checked.
		var assets = Enumerable.Range(1, 3).Select(i => new MediaAsset { ClaimAssetCategoryId = category, FileName = $"p{i}.jpg", Order = i }).ToList();

		Assert.Equal(3, await repository.InsertAllAsync(assets));
		assets[0].FileName = "renamed.jpg";
		// The row already exists after the insert, so this save is expected to update it in place
		// rather than add a fourth row.
		await repository.SaveAsync(assets[0]);
		await repository.DeleteAsync(assets[1]);

		var rows = await repository.WhereAsync(a => a.ClaimAssetCategoryId == category);
		// With asset 1 renamed and asset 2 deleted, the category holds Order 1 "renamed.jpg" and
		// Order 3 "p3.jpg"; only p3.jpg has Order > 1, so the count below is 1.
		Assert.Equal(new[] { "renamed.jpg", "p3.jpg" }, rows.OrderBy(a => a.Order).Select(a => a.FileName));
		Assert.Equal(1, await repository.CountAsync(a => a.Order > 1));
		Assert.Equal(1, await repository.DeleteAllAsync(new[] { assets[2] }));
		Assert.False(await repository.AnyAsync(a => a.FileName == "p3.jpg"));
		await repository.Destroy();
		Assert.False(repository.Initialized);
	}

	[Fact]
	public async Task DatabaseWorkerOpensAndWipesAUsersDatabaseAndPhotos()
	{
		// The media row saved below is expected to land in the database the worker has just
		// opened, which is what lets DestroyAsync find the files that the row names.
		var worker = app.Services.GetRequiredService<IDatabaseWorker>();
		var storage = app.Services.GetRequiredService<ILocalStorageService>();
		var media = app.Services.GetRequiredService<IRepository<MediaAsset>>();
		try
		{
			await worker.InitializeAsync("dbworker");
			Assert.True(worker.Initialized);
			// The worker is expected to name the database file after the user name plus ".db3", in
			// local storage.
			Assert.True(storage.Exists("dbworker.db3"));
			// A photo and a thumbnail are written and then referenced by a MediaAsset row, so the
			// assertions after DestroyAsync show that files named by rows are removed along with
			// the database file.
			storage.PutData("dbworker-photo.jpg", [1, 2, 3]);
			storage.PutData("dbworker-thumb.jpg", [4]);
			await media.SaveAsync(new MediaAsset { FileName = "dbworker-photo.jpg", ThumbnailFilename = "dbworker-thumb.jpg" });

			await worker.DestroyAsync("dbworker");

			Assert.False(worker.Initialized);
			Assert.False(storage.Exists("dbworker.db3"));
			Assert.False(storage.Exists("dbworker-photo.jpg"));
			Assert.False(storage.Exists("dbworker-thumb.jpg"));
		}
		finally
		{
			// The signed-in adjuster's database, as sign-in opens it.
			await worker.InitializeAsync("jadams");
		}
	}

	[Fact]
	public async Task ClaimSyncMirrorsTheServerList()
	{
		// Signing in first lets the remote client read the adjuster's claims from the backend.
		await app.SignInAsync();
		var local = new ClaimRepository();
		await local.Initialize(TempDb());
		var remote = app.Services.GetRequiredService<IReadyOnlyClient<Claim, Guid?>>();
		var synchronizer = app.Services.GetRequiredService<IReadOnlySynchronizer<Claim, Guid?>>();
		var serverClaims = (await remote.RetrieveAll()).Payload;
		var changed = serverClaims[0];
		var originalNumber = changed.ClaimNo;
		// The first server claim is saved locally with a changed number, and a claim the server
		// lacks is added, so one sync can be checked for both overwriting and removal.
		changed.ClaimNo = "LOCAL-EDIT";
		await local.SaveAsync(changed);
		await local.SaveAsync(new Claim { Id = Guid.NewGuid(), ClaimNo = "GONE" });

		Assert.Equal(ServiceResultStatus.Success, (await synchronizer.SynchronizeAll(local, remote)).Status);

		var rows = await local.GetAllAsync();
		Assert.Equal(serverClaims.Select(c => c.Id).OrderBy(i => i), rows.Select(c => c.Id).OrderBy(i => i));
		// After SynchronizeAll the local Ids equal the server's exactly, so "GONE" has been
		// removed, and the edited claim carries the server's number again.
		Assert.Equal(originalNumber, rows.Single(c => c.Id == changed.Id).ClaimNo);

		Assert.Equal(ServiceResultStatus.Success, (await synchronizer.SynchronizeItem(local, remote, changed.Id)).Status);
		// An Id the server does not know gives a non-success status, and neither single-item call
		// changes the number of local rows.
		Assert.NotEqual(ServiceResultStatus.Success, (await synchronizer.SynchronizeItem(local, remote, Guid.NewGuid())).Status);
		Assert.Equal(rows.Count, (await local.GetAllAsync()).Count);
	}

	/// <summary>
	/// Each row pairs a source of truth with where the note starts out and gives both sides
	/// afterwards, "-" meaning no row; for example, Mobile with "R" expects both sides empty,
	/// because a remote-only item is removed when the device is the truth.
	/// </summary>
	public static TheoryData<SourceOfTruth, string, string> MergeCases => new()
	{
		// truth, what each side holds (L = local only, R = remote only, C = both, changed), expected after
		{ SourceOfTruth.Server, "L", "local:- remote:-" },
		{ SourceOfTruth.Mobile, "L", "local:L remote:L" },
		{ SourceOfTruth.Server, "R", "local:R remote:R" },
		{ SourceOfTruth.Mobile, "R", "local:- remote:-" },
		{ SourceOfTruth.Server, "C", "local:remote remote:remote" },
		{ SourceOfTruth.Mobile, "C", "local:local remote:local" },
	};

	[Theory]
	[MemberData(nameof(MergeCases))]
	public async Task TrackingNoteMergeResolvesEachSideBySourceOfTruth(SourceOfTruth truth, string side, string expected)
	{
		var local = new TrackingNoteRepository();
		await local.Initialize(TempDb());
		var remote = new FakeCrudNew();
		var id = Guid.NewGuid();
		// In case "C" both sides hold the same Id with the notes "local" and "remote", so the note
		// left afterwards shows which side won.
		if (side is "L" or "C")
			await local.SaveAsync(new TrackingNote { Id = id, Note = side == "C" ? "local" : "L" });
		if (side is "R" or "C")
			remote.Items.Add(new TrackingNote { Id = id, Note = side == "C" ? "remote" : "R" });
		var synchronizer = app.Services.GetRequiredService<ISynchronizerNew<TrackingNote, Guid?>>();

		Assert.Equal(ServiceResultStatus.Success, (await synchronizer.SynchronizeAll(local, remote, truth, false)).Status);

		// SingleOrDefault throws on two rows, so this also checks that each side ends with at most
		// one note.
		var localNote = (await local.GetAllAsync()).SingleOrDefault()?.Note ?? "-";
		Assert.Equal(expected, $"local:{localNote} remote:{remote.Items.SingleOrDefault()?.Note ?? "-"}");
	}

	[Fact]
	public async Task MergeLeavesLocalDataWhenTheServerCannotBeRead()
	{
		var local = new TrackingNoteRepository();
		await local.Initialize(TempDb());
		await local.SaveAsync(new TrackingNote { Id = Guid.NewGuid(), Note = "kept" });
		var synchronizer = app.Services.GetRequiredService<ISynchronizerNew<TrackingNote, Guid?>>();

		// While Offline is set, Retrieve reports Offline; the sync is expected to pass that status
		// on and must not read the failed fetch as an empty server that would delete the local
		// note.
		var result = await synchronizer.SynchronizeAll(local, new FakeCrudNew { Offline = true }, SourceOfTruth.Server, false);

		Assert.Equal(ServiceResultStatus.Offline, result.Status);
		Assert.Single(await local.GetAllAsync());
	}

	[Fact]
	public async Task InspectionSyncOnAnOtherDeviceTakesTheServersItemsAndStopsBeforeDataLoss()
	{
		var synchronizer = app.Services.GetRequiredService<IBulkCrudSynchronizer<ClaimInputResult, Guid?, Guid>>();
		var claimId = Guid.NewGuid();
		var local = new ClaimInputResultRepository();
		await local.Initialize(TempDb());
		var localOnly = new ClaimInputResult { Id = Guid.NewGuid(), ClaimId = claimId, Result = "local" };
		await local.SaveAsync(localOnly);
		var remote = new FakeBulkClient();

		// Server truth with nothing on the server: deleting the device's items would lose them.
		Assert.Equal(ServiceResultStatus.PotentialDataLoss, (await synchronizer.SynchronizeItems(local, remote, claimId, SourceOfTruth.Server, true)).Status);
		Assert.Single(await local.GetAllAsync());
		Assert.Empty(remote.Items);

		// Server truth: the server's items replace the device's.
		var serverItem = new ClaimInputResult { Id = Guid.NewGuid(), ClaimId = claimId, Result = "server" };
		remote.Items.Add(serverItem);
		Assert.Equal(ServiceResultStatus.Success, (await synchronizer.SynchronizeItems(local, remote, claimId, SourceOfTruth.Server, true)).Status);
		// Once the server has one item, server truth replaces the device's rows: localOnly is
		// deleted and only "server" remains locally, while the server list is left as it was.
		Assert.Equal(new[] { "server" }, (await local.GetAllAsync()).Select(r => r.Result));
		Assert.Single(remote.Items);

		// Mobile truth (the main device): the device's items replace the server's.
		await local.DeleteAllAsync();
		await local.SaveAsync(localOnly);
		Assert.Equal(ServiceResultStatus.Success, (await synchronizer.SynchronizeItems(local, remote, claimId, SourceOfTruth.Mobile, true)).Status);
		Assert.Equal(new[] { "local" }, remote.Items.Select(r => r.Result));
		Assert.Single(await local.GetAllAsync());
	}

	/// <summary>
	/// A null text means no result row at all, and an empty text is expected to count as NotStarted
	/// just like a missing row; a MultiSelect with a complete result still expects NotStarted, and
	/// a MandatorySelectAdd with no children expects InProgress.
	/// </summary>
	public static TheoryData<string, string, bool, ClaimInputCompletenessStatus> CompletenessCases => new()
	{
		// input type, result text, result complete (null text = no result row), expected
		{ "Text", null, false, ClaimInputCompletenessStatus.NotStarted },
		{ "Text", "", false, ClaimInputCompletenessStatus.NotStarted },
		{ "Text", "wet", false, ClaimInputCompletenessStatus.InProgress },
		{ "Text", "wet", true, ClaimInputCompletenessStatus.Complete },
		{ "MultiSelect", "x", true, ClaimInputCompletenessStatus.NotStarted },
		{ "MandatorySelectAdd", "x", true, ClaimInputCompletenessStatus.InProgress },
	};

	[Theory]
	[MemberData(nameof(CompletenessCases))]
	public void ReportInputCompleteness(string inputType, string result, bool complete, ClaimInputCompletenessStatus expected)
	{
		var type = new FormInputType { Id = Guid.NewGuid(), InputType = inputType };
		var input = new ClaimFormInput { Id = Guid.NewGuid(), FormInputTypeId = type.Id.Value };
		// DispatchProxy.Create returns an object derived from FakeInspectionData that implements
		// the interface, so the double cast through object reaches the lists, and any interface
		// member outside the three getters throws NotSupportedException.
		var data = DispatchProxy.Create<IInspectionDataManagerService, FakeInspectionData>();
		var fake = (FakeInspectionData)(object)data;
		fake.Types = [type];
		fake.Inputs = [input];
		if (result != null)
			fake.Results = [new ClaimInputResult { Id = Guid.NewGuid(), ClaimFormInputId = input.Id.Value, Result = result, Complete = complete }];

		// requreAtLeastOneChild is set only for MandatorySelectAdd, which is why that row stays
		// InProgress without child inputs.
		Assert.Equal(expected, new InputCompletenessCalculatorService(data).GetComplenessStatusForNode(input, requreAtLeastOneChild: inputType == "MandatorySelectAdd"));
	}

	[Fact]
	public void SingleSelectIsCompleteOnlyWhenTheChosenOptionsFollowUpIs()
	{
		var single = new FormInputType { Id = Guid.NewGuid(), InputType = "SingleSelect" };
		var text = new FormInputType { Id = Guid.NewGuid(), InputType = "Text" };
		var option = Guid.NewGuid();
		var parent = new ClaimFormInput { Id = Guid.NewGuid(), FormInputTypeId = single.Id.Value };
		// followUp hangs on the option the parent's result chooses, while other hangs on a random
		// option that is never chosen and never gets a result.
		var followUp = new ClaimFormInput { Id = Guid.NewGuid(), FormInputTypeId = text.Id.Value, ParentFormInputId = parent.Id, ParentFormOptionId = option };
		var other = new ClaimFormInput { Id = Guid.NewGuid(), FormInputTypeId = text.Id.Value, ParentFormInputId = parent.Id, ParentFormOptionId = Guid.NewGuid() };
		var data = DispatchProxy.Create<IInspectionDataManagerService, FakeInspectionData>();
		var fake = (FakeInspectionData)(object)data;
		fake.Types = [single, text];
		fake.Inputs = [parent, followUp, other];
		fake.Results = [new ClaimInputResult { Id = Guid.NewGuid(), ClaimFormInputId = parent.Id.Value, FormOptionId = option, Complete = true }];
		var calculator = new InputCompletenessCalculatorService(data);

		// The parent's own result is complete, yet InProgress is expected because the chosen
		// option's follow-up has no result; the unanswered other child does not hold the parent
		// back.
		Assert.Equal(ClaimInputCompletenessStatus.InProgress, calculator.GetComplenessStatusForNode(parent));
		// The result is added after the calculator was built, so the second call expects the
		// calculator to read the data again rather than keep a snapshot.
		fake.Results.Add(new ClaimInputResult { Id = Guid.NewGuid(), ClaimFormInputId = followUp.Id.Value, Result = "yes", Complete = true });
		Assert.Equal(ClaimInputCompletenessStatus.Complete, calculator.GetComplenessStatusForNode(parent));
	}

	#region Fakes of the server clients

	/// <summary>The inspection data the calculator reads: form input types, inputs and results.</summary>
	public class FakeInspectionData : DispatchProxy
	{
		public List<FormInputType> Types = [];
		public List<ClaimFormInput> Inputs = [];
		public List<ClaimInputResult> Results = [];

		/// <summary>
		/// Property getters reach the proxy as methods named "get_" plus the property name, so the
		/// switch matches on those names.
		/// </summary>
		protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
		{
			"get_FormInputTypes" => Types,
			"get_ClaimFormInputs" => Inputs,
			"get_ClaimInputResults" => Results,
			_ => throw new NotSupportedException(method.Name)
		};
	}

	/// <summary>
	/// Plays the server for tracking notes: Items is the server's state, and Offline affects only
	/// the list Retrieve, while every other call changes Items and succeeds.
	/// </summary>
	sealed class FakeCrudNew : ICrudNew<TrackingNote, Guid?>
	{
		public List<TrackingNote> Items = [];
		public bool Offline;

		public Task<ServiceResult> Create(TrackingNote value) { Items.Add(value); return Task.FromResult(ServiceResult.Success()); }
		/// <summary>
		/// The argument is ignored, and a copy of Items is returned so that later changes to Items
		/// do not alter a list the synchronizer already holds.
		/// </summary>
		public Task<ServiceResult<IList<TrackingNote>>> Retrieve(TrackingNote t) => Task.FromResult(Offline
			? new ServiceResult<IList<TrackingNote>> { Status = ServiceResultStatus.Offline }
			: ServiceResult.Success<IList<TrackingNote>>(Items.ToList()));
		public Task<ServiceResult<TrackingNote>> RetrieveById(Guid? id, TrackingNote t) => Task.FromResult(ServiceResult.Success(Items.FirstOrDefault(i => i.Id == id)));
		/// <summary>
		/// Update removes any note with the same Id and then adds the input, so it also creates a
		/// note that was not there.
		/// </summary>
		public Task<ServiceResult> Update(TrackingNote input) { Items.RemoveAll(i => i.Id == input.Id); Items.Add(input); return Task.FromResult(ServiceResult.Success()); }
		public Task<ServiceResult> Delete(TrackingNote input) { Items.RemoveAll(i => i.Id == input.Id); return Task.FromResult(ServiceResult.Success()); }
		public Task<ServiceResult> DeleteById(Guid? id, TrackingNote t) { Items.RemoveAll(i => i.Id == id); return Task.FromResult(ServiceResult.Success()); }
	}

	/// <summary>
	/// Plays the inspection results server: BulkRetrieve filters by ClaimId as the bulk key, and
	/// every call completes at once with success.
	/// </summary>
	sealed class FakeBulkClient : IBulkCrudClient<ClaimInputResult, Guid?, Guid>
	{
		public List<ClaimInputResult> Items = [];

		static Task<ServiceResult> Done() => Task.FromResult(ServiceResult.Success());
		public Task<ServiceResult> Create(ClaimInputResult item) { Items.Add(item); return Done(); }
		public Task<ServiceResult<ClaimInputResult>> Retrieve(Guid? id) => Task.FromResult(ServiceResult.Success(Items.FirstOrDefault(i => i.Id == id)));
		public Task<ServiceResult<IList<ClaimInputResult>>> RetrieveAll() => Task.FromResult(ServiceResult.Success<IList<ClaimInputResult>>(Items.ToList()));
		/// <summary>
		/// The inner Delete finishes before returning, so its task can be dropped and the old row
		/// is gone before the new one is added.
		/// </summary>
		public Task<ServiceResult> Update(ClaimInputResult item) { Delete(item.Id); Items.Add(item); return Done(); }
		public Task<ServiceResult> Delete(ClaimInputResult item) => Delete(item.Id);
		public Task<ServiceResult> Delete(Guid? id) { Items.RemoveAll(i => i.Id == id); return Done(); }
		public Task<ServiceResult> BulkCreate(IList<ClaimInputResult> items) { Items.AddRange(items); return Done(); }
		public Task<ServiceResult<IList<ClaimInputResult>>> BulkRetrieve(Guid bulkId) => Task.FromResult(ServiceResult.Success<IList<ClaimInputResult>>(Items.Where(i => i.ClaimId == bulkId).ToList()));
		public Task<ServiceResult> BulkUpdate(IList<ClaimInputResult> items) { foreach (var item in items) Update(item); return Done(); }
		public Task<ServiceResult> BulkDelete(IList<ClaimInputResult> items) => BulkDelete(items.Select(i => i.Id).ToList());
		public Task<ServiceResult> BulkDelete(IList<Guid?> ids) { Items.RemoveAll(i => ids.Contains(i.Id)); return Done(); }
	}

	#endregion
}
