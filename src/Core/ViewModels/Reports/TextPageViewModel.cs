/*
 * Free-text report page whose note starts from the current page's saved result. Each edit updates
 * CanComplete and schedules a debounced save, and leaving the page saves at once. Saves are
 * skipped until the page is initialized. They are dispatched to the UI thread without waiting.
 */
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Reports;
public sealed class TextPageViewModel : BaseReportPageViewModel
{
    private readonly Debouncer _debouncer = new();
    public TextPageViewModel(IInspectionService inspectionService) : base(inspectionService)
    {
        // Set through the property, so it raises notifications and schedules a debounced save.
        // That save is skipped if the page is still not initialized when it runs.
        Note = InspectionService.CurrentPageResult;
    }

    private string _note;

    public string Note
    {
        get { return _note; }
        set
        {
            if (SetProperty(ref _note, value))
            {
                OnPropertyChanged(nameof(CanComplete));
                SaveValueWithDebounce();
            }
        }
    }

    public override string PageName => "Text";

    public override bool CanComplete => !string.IsNullOrWhiteSpace(Note);

    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        if (IsInitialized)
        {
            SaveValue();
        }
    }

    private void SaveValueWithDebounce()
    {
        // Passes SaveValue to the debouncer with a delay of 500 instead of saving on every change.
        _debouncer.Debounce(500, SaveValue);
    }

    private void SaveValue()
    {
        // Prevents writes before initialization, including the constructor's own debounced save
        // when it fires too early.
        if (!IsInitialized) return;
#pragma warning disable 4014
        // Not awaited. Note and CanComplete are read when the dispatched work runs, so the latest
        // text is saved.
        var _ = MauiThreadDispatcher.DispatchAsync(async () =>
        {
            await InspectionService.SetResultForCurrentPage(Note, CurrentClaimInputResultId, CanComplete);
        });
#pragma warning restore 4014
    }
}
