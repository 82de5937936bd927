/*
 * Shares one auto-reset event, created unsignaled; each Set releases a single waiter.
 */
using System.Threading;

namespace Lightning.MAUI.Core.Helpers;

public static class SyncHelper
{
    public static readonly AutoResetEvent ClaimSyncAttemptAppearedEvent = new(false);
}
