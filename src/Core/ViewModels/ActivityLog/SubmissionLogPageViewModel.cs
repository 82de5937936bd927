/*
 * Shows a claim's submission history as grouped entries on a claim-details page. Initialize shows
 * a loading dialog, fetches the activity logs for the selected claim, merges entries of the same
 * report type that fall in the same two-minute slice, and adds the groups to Logs. Failures are
 * logged and reported. The finally block refreshes the toolbar, runs base initialization and hides
 * the loading dialog, even after an error.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using System.Threading.Tasks;


namespace Lightning.MAUI.Core.ViewModels.ActivityLog;

public sealed class SubmissionLogPageViewModel : BaseClaimDetailsPageViewModel
{
    private readonly IActivityLogService _activityLogService;
    
    private bool _isListEmpty;

    public SubmissionLogPageViewModel(IActivityLogService activityLogService)
    {
        _activityLogService = activityLogService;

        Logs = new ObservableCollection<SubmissionLogItem>();
    }

    public override string PageName => AppResources.SubmissionPageTitle;

    public override ObservableCollection<MenuItem> MenuOptions
    {
        get
        {
            // A new empty collection is returned on every read, so this page offers no menu
            // options.
            return new ObservableCollection<MenuItem>();
        }
    }

    public override ObservableCollection<MenuItem> ClaimHeaderOptions =>
        new ObservableCollection<MenuItem> { _MenuItemFactory.CallInsuredMenuItem };
    
    public ObservableCollection<SubmissionLogItem> Logs { get; }

    public bool IsListEmpty
    {
        get => _isListEmpty;
        set
        {
            _isListEmpty = value;
            OnPropertyChanged();
        }
    }

    public override void ViewAppearing()
    {
        base.ViewAppearing();

        UpdateToolbarAction?.Invoke();
    }

    public override async Task Initialize()
    {
        try
        {
            await DialogService.ShowLoadingAsync();

            // A selected claim without an id falls back to Guid.Empty. An empty result sets
            // IsListEmpty so the view can react.
            var activityLogData = await _activityLogService.GetActivityLogs(ClaimsService.SelectedClaim.Id ?? Guid.Empty);

            IsListEmpty = !activityLogData.Any();

            // Buckets are fixed two-minute slices of ticks, not sliding windows. For example,
            // 10:00:30 and 10:01:50 on the same day share a bucket, but 10:01:50 and 10:02:10 do
            // not, although they are only 20 seconds apart. Each group takes its date and type
            // from its first entry and collects every report name.
            var logItems = activityLogData
                .GroupBy(c => new { t = c.SubmissionDate.Ticks / TimeSpan.FromMinutes(2).Ticks, c.ReportType })
                .Select(o => new SubmissionLogItem
                {
                    SubmissionDate = o.First().SubmissionDate.AddHours(-5),
                    ReportType = o.First().ReportType,
                    ReportNames = o.Select(g => g.ReportName).ToList()
                });

            // Logs is changed through the main-thread dispatcher so that its change notifications
            // are raised on that thread.
            await MauiThreadDispatcher.DispatchAsync(() => Logs.AddRangeAsync(logItems.ToList(), OnPropertyChangedUpdateSubmitStatusAsync));
        }
        catch (Exception exception)
        {
            Log($"Failed during ActivityLog initialization - " +
                $"ClaimId: {ClaimsService?.SelectedClaim?.Id}, " +
                $"Online: {AppService.Connected}, " +
                $"Message: {exception.Message}");
            SendException(exception);
            AppInsightsService.RecordException(exception);
        }
        finally
        {
            UpdateToolbarAction?.Invoke();
            await base.Initialize();
            await DialogService.HideLoadingAsync();
        }
    }
}
