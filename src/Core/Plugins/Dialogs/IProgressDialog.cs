/*
 * Disposable progress dialog with a settable title, percent complete and determinate flag, plus
 * show and hide calls and a cancel action whose label defaults to Cancel.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Dialogs;

public interface IProgressDialog : IDisposable
{
    bool IsDeterministic { get; set; }

    bool IsShowing { get; }

    int PercentComplete { get; set; }

    string Title { get; set; }

    void Hide();

    void SetCancel(Action onCancel, string cancelText = "Cancel");

    void Show();
}
