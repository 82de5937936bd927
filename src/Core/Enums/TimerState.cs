/*
 * Timer states: the initial state, then running or paused; Initial is the default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum TimerState
    {
        Initial, Running, Paused
    }
}
