using System.Net.Http;

namespace Lightning.MAUI.Core.Plugins.Network.ClientManager;

/// <summary>
/// a locked http client
/// </summary>
public sealed class LockedHttpClient : HttpClient
{
    /// <summary>
    /// This counter is separate from the one in the other LockedHttpClient, so Ids from the two
    /// classes can overlap.
    /// </summary>
    private static int _Count;

    /// <summary>
    /// gets or sets a flag to identify there is a token
    /// </summary>
    public bool HasToken;


    /// <summary>
    /// gets the id of this instance
    /// </summary>
    public readonly int Id;

    /// <summary>
    /// gets or sets whether this client is locked
    /// </summary>
    public bool Locked;

    /// <summary>
    /// gets whether this client needs to be refreshed
    /// </summary>
    public readonly bool Refresh;

    /// <summary>
    /// gets or sets the use count for this instance
    /// </summary>
    public int UseCount;

    /// <summary>
    /// constructor
    /// </summary>
    public LockedHttpClient()
        : base()
    {
        // All three constructors draw from the same counter, and the first instance gets Id 0.
        this.Id = _Count++;
    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="handler"></param>
    public LockedHttpClient(HttpMessageHandler handler)
        : base(handler)
    {
        this.Id = _Count++;
    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="handler"></param>
    /// <param name="disposeHandler"></param>
    public LockedHttpClient(HttpMessageHandler handler, bool disposeHandler)
        : base(handler, disposeHandler)
    {
        this.Id = _Count++;
    }
}
