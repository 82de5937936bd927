/*
 * Shows the content inventory logs of the selected claim as groups that can be expanded.
 * Initialize syncs the logs through the log service, then reads the logs and their items from the
 * local repositories. It numbers each log's items and attaches them to the log, builds a summary
 * description, and adds one group per log, newest submission first. The expand-or-collapse command
 * toggles a group's IsExpanded while the loading indicator is shown. Initialization errors are
 * logged and reported, not rethrown, and base initialisation and hiding the loader run whether
 * loading succeeded or not.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class ContentInventoryLogPageViewModel : BaseClaimDetailsPageViewModel
{
    private readonly IContentInventoryLogService _contentInventoryLogService;
    private readonly IRepository<ContentInventoryLog> _contentInventoryLogRepository;
    private readonly IRepository<ContentInventoryLogItem> _contentInventoryLogItemRepository;
    /// <summary>
    /// Empty collection, so this page offers no menu options.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions { get; } = new();

    public ContentInventoryLogPageViewModel(IContentInventoryLogService contentInventoryLogService,
        IRepository<ContentInventoryLog> contentInventoryLogRepository,
        IRepository<ContentInventoryLogItem> contentInventoryLogItemRepository)
    {
        _contentInventoryLogService = contentInventoryLogService;
        _contentInventoryLogRepository = contentInventoryLogRepository;
        _contentInventoryLogItemRepository = contentInventoryLogItemRepository;
        ContentInventoryLogs = new();
        ExpandOrCollapseGroupCommand = new CommandExt(async (logGroup) => await OnLogGroupExpandedOrCollapsed(logGroup));
    }

    public ObservableCollection<ContentInventoryLogGroup> ContentInventoryLogs { get; set; }
    public ICommandExt ExpandOrCollapseGroupCommand { get; }

    public override string PageName => AppResources.ContentsInventoryLog;

    public override ObservableCollection<MenuItem> ClaimHeaderOptions => new ObservableCollection<MenuItem>
    {
        _MenuItemFactory.CallInsuredMenuItem
    };

    public override async Task Initialize()
    {
        Log("Initialize: Start.");

        var claimId = ClaimsService.SelectedClaim?.Id;
        // Without a selected claim the method returns before the try, so neither the loading
        // indicator nor base.Initialize runs.
        if (!claimId.HasValue)
        {
            return;
        }

        try
        {
            try
            {
                await DialogService.ShowLoadingAsync();

                var isSyncSuccessful = await _contentInventoryLogService.SyncContentInventoryLogsAsync(claimId.Value);
                // A failed sync is only logged; the page still shows whatever the local repository
                // holds.
                if (!isSyncSuccessful)
                {
                    Log("Initialize: Synced failed.");
                }

                var claimContentInventoryLogs = await _contentInventoryLogRepository.WhereAsync(log => log.ClaimId == claimId.Value);
                // Sorts newest first by parsing SubmissionDateTime in the exact format dd/MM/yyyy
                // hh:mmtt with the invariant culture; a value that fails to parse counts as
                // DateTime.MinValue and sorts last.
                var localContentInventoryLogs = claimContentInventoryLogs.OrderByDescending(log => DateTime.TryParseExact(log.SubmissionDateTime, "dd/MM/yyyy hh:mmtt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date) ? date : DateTime.MinValue);
                var allContentInventoryDataIds = localContentInventoryLogs.Select(log => log.ContentInventoryDataId).ToList();
                // Fetches the items of all of the claim's logs in one query; the loop below splits
                // them out per log.
                var localContentInventoryLogItems = await _contentInventoryLogItemRepository.WhereAsync(item => allContentInventoryDataIds.Contains(item.ContentInventoryDataId));


                foreach (var localContentInventoryLog in localContentInventoryLogs)
                {
                    var allLogItems = localContentInventoryLogItems.Where(item => item.ContentInventoryDataId == localContentInventoryLog.ContentInventoryDataId);

                    var index = 1;
                    // Numbers items 1, 2, 3 in repository order, so a log with three items gets
                    // ViewModelItemNumber 1 to 3, and the OrderBy below keeps that order.
                    foreach (var item in allLogItems)
                    {
                        item.ViewModelItemNumber = index;
                        index++;
                    }

                    localContentInventoryLog.ContentInventories = allLogItems.OrderBy(item => item.ViewModelItemNumber).ToList();

                    // One item gives a description made of its name, a space and its own
                    // description; zero or several items get the multiple-items text.
                    if (localContentInventoryLog.ContentInventories.Count == 1)
                    {
                        var logItem = localContentInventoryLog.ContentInventories.Single();
                        localContentInventoryLog.ViewModelDescription = logItem.ItemName + " " + logItem.ViewModelDescription;
                    }
                    else
                    {
                        localContentInventoryLog.ViewModelDescription = AppResources.MultipleItems;
                    }

                    ContentInventoryLogs.Add(new ContentInventoryLogGroup(localContentInventoryLog));
                }
                OnPropertyChanged(nameof(ContentInventoryLogs));
            }
            catch (Exception ex)
            {
                Log($"Failed during initialization - ClaimId: {ClaimsService?.SelectedClaim?.Id}, Online: {AppService.Connected}, Message: {ex.Message}");
                SendException(ex);
                AppInsightsService.RecordException(ex);
            }
        }
        finally
        {
            await base.Initialize();
            await DialogService.HideLoadingAsync();
        }

        Log("Initialize: Done");
    }

    private async Task OnLogGroupExpandedOrCollapsed(object group)
    {
        try
        {
            IsBusy = true;
            await DialogService.ShowLoadingAsync();

            if (group is ContentInventoryLogGroup logGroup)
            {
                // Single-item groups never toggle, and the finally block still hides the loader
                // after this return.
                if (logGroup is not { IsSingleItem: false })
                {
                    return;
                }

                // A group that is no longer in the collection gives -1 and is ignored.
                var index = ContentInventoryLogs.IndexOf(logGroup);
                if (index == -1)
                {
                    return;
                }
                
                await Task.Delay(50);
                ContentInventoryLogs[index].IsExpanded = !logGroup.IsExpanded;
                OnPropertyChanged(nameof(ContentInventoryLogs));
            }
        }
        finally
        {
            await DialogService.HideLoadingAsync();
            IsBusy = false;
        }
    }
}
