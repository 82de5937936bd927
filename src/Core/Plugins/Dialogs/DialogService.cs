using System.Globalization;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace Lightning.MAUI.Core.Plugins.Dialogs;

/// <summary>
/// Alerts, confirmations, action sheets and prompts on the current Shell page, run on that page's
/// dispatcher; loading and progress through an IProgressDialog (IDialogsConfiguration.CustomLoadingDialog
/// when set).
/// </summary>
public class DialogService : IDialogService
{
    private readonly IDialogsConfiguration _Configuration;
    private IProgressDialog _loading;
    private IProgressDialog _progress;

    public DialogService(IDialogsConfiguration configuration)
    {
        _Configuration = configuration;
    }

    /// <summary>
    /// The page dialogs show on: the Shell's current page, else the first window's page.
    /// </summary>
    internal static Page CurrentPage
        => Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page;

    #region Alerts

    public void ShowToast(string message, ToastDuration length)
        => _ = OnPage(_ => Toast.Make(message, length).Show());

    public async Task AlertAsync(string message, string title, string button, Action onOk = null)
    {
        await OnPage(page => page.DisplayAlertAsync(title, message, button));
        onOk?.Invoke();
    }

    public async Task ConfirmAsync(string message, string title, string positiveButton, Action onPositive,
        string negativeButton, Action onNegative)
    {
        var confirmed = await OnPage(page => page.DisplayAlertAsync(title, message, positiveButton, negativeButton));
        (confirmed ? onPositive : onNegative)?.Invoke();
    }

    /// <summary>
    /// Returns the text of the button pressed.
    /// </summary>
    public async Task<string> GetConfirmationResultAsync(string message, string title, string positiveButton,
        string negativeButton)
        => await OnPage(page => page.DisplayAlertAsync(title, message, positiveButton, negativeButton))
            ? positiveButton
            : negativeButton;

    /// <summary>
    /// An action sheet has one heading, so a message is shown under the title in it.
    /// </summary>
    public async Task ShowActionSheet(string title, string message, string cancel, string destructive,
        Action<string> callback, params string[] buttons)
    {
        var heading = string.IsNullOrEmpty(message) ? title
            : string.IsNullOrEmpty(title) ? message : $"{title}\n{message}";
        var result = await OnPage(page => page.DisplayActionSheetAsync(heading, cancel, destructive, buttons));
        // A sheet with a Cancel button calls back for its other buttons only, not for Cancel or a
        // dismissal; a sheet without one hands on whatever ended it, a dismissal (null) included.
        if (cancel == null || (result != null && result != cancel))
            callback?.Invoke(result);
    }

    public async Task ShowPrompt(string title, string message, string affirmButton, string denyButton,
        Action<string> onAffirm, Action onDeny = null, string initialValue = "", string placeholder = "",
        Func<string, bool> isValidData = null, bool isPassword = false)
    {
        // The prompt cannot disable its affirm button, so an answer that fails isValidData asks again.
        var text = initialValue;
        while (true)
        {
            text = await OnPage(page => page.DisplayPromptAsync(title, message, affirmButton, denyButton, placeholder,
                initialValue: text));
            if (text == null)
            {
                onDeny?.Invoke();
                return;
            }
            if (isValidData == null || isValidData(text))
            {
                onAffirm?.Invoke(text);
                return;
            }
        }
    }

    /// <summary>
    /// Asks for a date typed in the current culture's short date form.
    /// </summary>
    public async Task DatePickerAsync(DateTime? date, Action<DateTime> onSet, Action onCancel)
    {
        var text = await OnPage(page => page.DisplayPromptAsync(string.Empty, string.Empty,
            initialValue: (date ?? DateTime.Today).ToString("d", CultureInfo.CurrentCulture)));
        if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var value))
            onSet?.Invoke(value);
        else
            onCancel?.Invoke();
    }

    /// <summary>
    /// Asks for a duration typed as hours:minutes.
    /// </summary>
    public async Task TimespanDialogWheelPicker(TimeSpan timeSpan, string title, string message, string affirmButton,
        string denyButton, Action<TimeSpan> onAffirm, Action onDeny = null)
    {
        var text = await OnPage(page => page.DisplayPromptAsync(title, message, affirmButton, denyButton,
            initialValue: timeSpan.ToString(@"hh\:mm"), keyboard: Keyboard.Numeric));
        if (TimeSpan.TryParseExact(text, @"h\:mm", CultureInfo.InvariantCulture, out var value))
            onAffirm?.Invoke(value);
        else
            onDeny?.Invoke();
    }

    /// <summary>
    /// Closes the loading and progress dialogs.
    /// </summary>
    public void CancelAll()
    {
        Close(ref _loading);
        Close(ref _progress);
    }

    #endregion

    #region Loading and progress

    public Task ShowLoadingAsync() => ShowLoadingAsync(null);

    public Task ShowLoadingAsync(string message)
    {
        _loading ??= _Configuration?.CustomLoadingDialog?.Invoke(message) ?? new ProgressDialog();
        _loading.Title = message;
        _loading.IsDeterministic = false;
        _loading.Show();
        return Task.CompletedTask;
    }

    public Task UpdateLoadingAsync(string message)
    {
        if (_loading != null)
            _loading.Title = message;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Hides on the main thread (after the work queued there before it) and completes once hidden.
    /// </summary>
    public Task HideLoadingAsync() => MainThread.InvokeOnMainThreadAsync(() => Close(ref _loading));

    public Task ShowProgressAsync() => ShowProgressAsync(null, 0);

    public Task ShowProgressAsync(string message) => ShowProgressAsync(message, 0);

    public Task ShowProgressAsync(string message, float value)
    {
        _progress ??= new ProgressDialog { IsDeterministic = true };
        _progress.Show();
        return UpdateProgressAsync(message, value);
    }

    public Task UpdateProgressAsync(float value) => UpdateProgressAsync(_progress?.Title, value);

    /// <summary>
    /// value is the fraction done, 0 to 1.
    /// </summary>
    public Task UpdateProgressAsync(string message, float value)
    {
        if (_progress != null)
        {
            _progress.Title = message;
            _progress.PercentComplete = (int)Math.Round(Math.Clamp(value, 0, 1) * 100);
        }
        return Task.CompletedTask;
    }

    public Task HideProgressAsync()
    {
        Close(ref _progress);
        return Task.CompletedTask;
    }

    #endregion

    private static void Close(ref IProgressDialog dialog)
    {
        var current = Interlocked.Exchange(ref dialog, null);
        current?.Hide();
        current?.Dispose();
    }

    private static Task<T> OnPage<T>(Func<Page, Task<T>> show)
    {
        var page = CurrentPage ?? throw new InvalidOperationException("No page is showing to display the dialog on.");
        return page.Dispatcher.DispatchAsync(() => show(page));
    }

    private static Task OnPage(Func<Page, Task> show)
    {
        var page = CurrentPage ?? throw new InvalidOperationException("No page is showing to display the dialog on.");
        return page.Dispatcher.DispatchAsync(() => show(page));
    }
}
