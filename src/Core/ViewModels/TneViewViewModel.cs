/*
 * Lists all TneEntry records newest first and keeps the list in step with ITneEntryService while
 * the page is visible. Each appearance subscribes to the service's record and sync-state events
 * and to the collection's own changes, then rebuilds TneRecords with one TneEntryViewModel per
 * entry. Disappearance removes those handlers. Record events are applied on the main thread,
 * matching rows by entry Id. Swipe actions are off while a sync runs, and the count properties are
 * re-raised whenever the collection changes.
 */
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Services;
#nullable enable

using Lightning.MAUI.Core.Services.Events;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.ViewModels.TimeNotesExpenses;

namespace Lightning.MAUI.Core.ViewModels;

public sealed class TneViewViewModel : BasePageViewModel
{
  private readonly ITneEntryService _tneEntryService;
  private readonly IClaimsService _claimService;
  private readonly IWorkCodeService _workCodeService;
  private bool _canUseSwipeActions;

  public override string PageName => AppResources.TNEPageViewTitle;

  public Command<TneEntryViewModel>? RemoveItemCommand { get; set; }
  public Command<TneEntryViewModel>? EditItemCommand { get; set; }
  public ObservableCollection<TneEntryViewModel> TneRecords { get; } = new();

  public TneViewViewModel(ITneEntryService tneEntryService, IClaimsService claimService, IWorkCodeService workCodeService)
  {
    _tneEntryService = tneEntryService;
    _claimService = claimService;
    _workCodeService = workCodeService;

    RemoveItemCommand = new Command<TneEntryViewModel>(async x => await RemoveSelectedItem(x));
    EditItemCommand = new Command<TneEntryViewModel>(async x => await EditSelectedItem(x));
  }

  public bool ShowNoRecords => TneRecords.Count <= 0;
  public override async Task ViewAppearedAsync()
  {
    await base.ViewAppearedAsync();
    // Swipe actions stay disabled during the rebuild so no edit or delete targets a row that is
    // about to be cleared.
    CanUseSwipeActions = false;

    var transactions = await _tneEntryService.GetAllAsync();
    // Orders the results by TransactionDate in a descending order :
    var orderedTransactions = transactions.OrderByDescending(x => x.TransactionDate);

    // Handlers attach before the list is cleared so service events during the rebuild are not
    // lost. They must be removed in ViewDisappeared, or each appearance would add another set.
    TneRecords.CollectionChanged += TneRecordsOnCollectionChanged;
    _tneEntryService.RecordChanged += TneEntryServiceOnRecordChanged;
    _tneEntryService.SyncStateChanged += TneEntryServiceOnSyncStateChanged;

    // Clearing raises CollectionChanged, which already updates NumberOfItems, InvalidEntries and
    // ShowNoRecords.
    TneRecords.Clear();

    // Uses the ordered transactions to populate the views
    foreach (var transaction in orderedTransactions)
    {
      var transactionViewModel = await TneEntryToViewModel(transaction);
      // A row added by a service event while the list was being rebuilt is newer; keep it.
      if (!TneRecords.Any(x => x.TneEntry.Id == transaction.Id))
        TneRecords.Add(transactionViewModel);
    }

    // Uses the service's current state because a SyncStateChanged event may have fired before the
    // handler was attached.
    CanUseSwipeActions = !_tneEntryService.IsSyncInProgress;
  }

  public override void ViewDisappeared()
  {
    base.ViewDisappeared();

    TneRecords.CollectionChanged -= TneRecordsOnCollectionChanged;
    _tneEntryService.RecordChanged -= TneEntryServiceOnRecordChanged;
    _tneEntryService.SyncStateChanged -= TneEntryServiceOnSyncStateChanged;
  }

  public int NumberOfItems => TneRecords.Count;
  public int InvalidEntries => TneRecords.Count(x => x.TneEntry.HasError);

  public bool CanUseSwipeActions
  {
    get => _canUseSwipeActions;
    set => SetProperty(ref _canUseSwipeActions, value);
  }

  private async Task EditSelectedItem(TneEntryViewModel? arg)
  {
    if (arg is null)
      return;

    var extras = new Dictionary<string, object>
            {
                { "Guid", arg.TneEntry.Id }
            };

    await NavigationService.GoToAsync("CaptureTimeNotesExpensePage", true, extras);
  }

  private async Task RemoveSelectedItem(TneEntryViewModel? tneEntryView)
  {
    if (tneEntryView is null)
      return;

    await _tneEntryService.DeleteTneEntry(tneEntryView.TneEntry);

    // The row is removed only after the delete returns. If the delete throws, the row stays.
    TneRecords.Remove(tneEntryView);
  }

  private void TneRecordsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
  {
    RaiseChangedFields();
  }

  private void RaiseChangedFields()
  {
    OnPropertyChanged(nameof(NumberOfItems));
    OnPropertyChanged(nameof(InvalidEntries));
    OnPropertyChanged(nameof(ShowNoRecords));
  }

  private void TneEntryServiceOnRecordChanged(object? sender, RecordChangedEventArgs<TneEntry> e)
  {
    // The service may raise the event off the UI thread, so collection changes are marshalled onto
    // the main thread.
    _ = MainThread.InvokeOnMainThreadAsync(async () =>
    {
      try
      {
        var vm = TneRecords.FirstOrDefault(x => x.TneEntry.Id == e.Entry.Id);

        switch (e.ChangeType)
        {
          // An existing row for a created or updated entry is refreshed in place.
          case RecordChangeType.Create or RecordChangeType.Update when vm is not null:
            await vm.SetTneEntryAsync(e.Entry);
            break;
          case RecordChangeType.Create or RecordChangeType.Update when vm is null:
            // Building the view model awaits two lookups, so the Id check is repeated afterwards.
            var created = await TneEntryToViewModel(e.Entry);
            // The list rebuild may have added this entry meanwhile; that row is refreshed instead.
            vm = TneRecords.FirstOrDefault(x => x.TneEntry.Id == e.Entry.Id);
            if (vm is null)
              TneRecords.Add(created);
            else
              await vm.SetTneEntryAsync(e.Entry);
            break;
          // A delete for an Id with no row falls to the default case. The throw there is caught
          // below and logged.
          case RecordChangeType.Delete when vm is not null:
            TneRecords.Remove(vm);
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }

        RaiseChangedFields();
      }
      catch (Exception ex)
      {
        _Log.LogError(ex, $"Unable to update UI after TneEntry Sync: {e.Entry}", e.Entry);
      }
    });
  }

  private void TneEntryServiceOnSyncStateChanged(object? sender, bool isSyncInProgress)
  {
    // For example, a sync starting sets this to false and hides edit and delete swipes until the
    // sync ends.
    CanUseSwipeActions = !isSyncInProgress;
  }

  private async Task<TneEntryViewModel> TneEntryToViewModel(TneEntry item)
  {
    // Each row gets its own view model sharing this page's services, and its fields are filled
    // before it is returned.
    var viewModel = new TneEntryViewModel(_claimService, _workCodeService);
    await viewModel.SetTneEntryAsync(item);
    return viewModel;
  }
}
