/*
 * Dialog plugin contract for toasts, alerts, confirmations, action sheets, date and time pickers,
 * text prompts, and loading and progress overlays. Most operations are asynchronous, while
 * ShowToast and CancelAll return void. Most methods hand results back through Action delegates,
 * but GetConfirmationResultAsync returns the chosen answer as a string instead. Loading and
 * progress each have their own show, update and hide calls, and the overloads add an optional
 * message or a starting value.
 */
using CommunityToolkit.Maui.Core;
using System;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Plugins.Dialogs;

public interface IDialogService
{
    void ShowToast(string message, ToastDuration length);

    Task AlertAsync(string message, string title, string button, Action onOk = null);

    Task ConfirmAsync(string message, string title, string positiveButton, Action onPositive, string negativeButton,
        Action onNegative);

    Task<string> GetConfirmationResultAsync(string message, string title, string positiveButton, string negativeButton);

    /// <summary>
    /// Because buttons is a params array, options can be listed inline after the callback, which
    /// receives the chosen button as a string.
    /// </summary>
    Task ShowActionSheet(string title, string message, string cancel, string destructive,
        Action<string> callback, params string[] buttons);

    /// <summary>
    /// Because date is nullable, the picker can open with no preset date.
    /// </summary>
    Task DatePickerAsync(DateTime? date, Action<DateTime> onSet, Action onCancel);

    Task TimespanDialogWheelPicker(TimeSpan timeSpan, string title, string message, string affirmButton, string denyButton,
        Action<TimeSpan> onAffirm, Action onDeny = null);

    void CancelAll();

    Task ShowLoadingAsync();

    Task ShowLoadingAsync(string message);

    Task UpdateLoadingAsync(string message);

    Task HideLoadingAsync();

    Task ShowProgressAsync();

    Task ShowProgressAsync(string message);

    Task ShowProgressAsync(string message, float value);

    Task UpdateProgressAsync(float value);

    Task UpdateProgressAsync(string message, float value);

    Task HideProgressAsync();

    /// <summary>
    /// initialValue and placeholder default to empty strings, not null, unlike the optional callbacks.
    /// </summary>
    Task ShowPrompt(string title, string message, string affirmButton, string denyButton, Action<string> onAffirm,
        Action onDeny = null, string initialValue = "", string placeholder = "", Func<string, bool> isValidData = null, bool isPassword = false);
}
