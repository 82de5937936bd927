namespace Lightning.MAUI.Core.Plugins.Dialogs;

/// <summary>
/// Shows as the busy indicator of the current Shell page (Page.IsBusy) while it is showing.
/// </summary>
public class ProgressDialog : IProgressDialog
{
    private Page _page;
    private Action _onCancel;

    public bool IsDeterministic { get; set; }

    public bool IsShowing { get; private set; }

    public int PercentComplete { get; set; }

    public string Title { get; set; }

    public string CancelText { get; private set; }

    public void Show()
    {
        IsShowing = true;
        _page = DialogService.CurrentPage;
        SetBusy(_page, true);
    }

    public void Hide()
    {
        IsShowing = false;
        SetBusy(_page, false);
        _page = null;
    }

    public void SetCancel(Action onCancel, string cancelText = "Cancel")
    {
        _onCancel = onCancel;
        CancelText = cancelText;
    }

    /// <summary>
    /// Hides the dialog; a dialog that was still showing counts as cancelled.
    /// </summary>
    public void Dispose()
    {
        if (!IsShowing)
            return;
        Hide();
        _onCancel?.Invoke();
    }

    private static void SetBusy(Page page, bool busy)
    {
        if (page == null)
            return;
        if (page.Dispatcher?.IsDispatchRequired == true)
            page.Dispatcher.Dispatch(() => page.IsBusy = busy);
        else
            page.IsBusy = busy;
    }
}
