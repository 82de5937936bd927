/*
 * Location service states. None is the zero value, so a new state field reads None.
 */
namespace Lightning.MAUI.Core.Plugins.Location;

public enum LocationServiceState
{
    None,

    Started,

    Stopped,

    Error,

    Disabled,

    Enabled
}
