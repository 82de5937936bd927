/*
 * Write-only popup properties: callers push progress, message and size but cannot read them back.
 */
using Lightning.MAUI.Core.Plugins.Dialogs;

namespace Lightning.MAUI.Core.Plugins.Dialogs;

public interface IUpdatablePopup
{
    float Progress { set; }

    string Message { set; }

    double PopupWidth { set; }

    double PopupHeight { set; }
}
