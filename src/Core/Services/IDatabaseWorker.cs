/*
 * Per-user database lifecycle: initialize or destroy by user id, with an Initialized flag.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

public interface IDatabaseWorker
{
    bool Initialized { get; }

    Task InitializeAsync(string userId);

    Task DestroyAsync(string userId);
}
