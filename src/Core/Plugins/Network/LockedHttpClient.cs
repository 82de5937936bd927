using System.Net.Http.Headers;

namespace Lightning.MAUI.Core.Plugins.Network;

/// <summary>
/// http client locking service
/// </summary>
public sealed class LockedHttpClient : IDisposable
{

    /// <summary>
    /// Shared by every instance so each Id is distinct; Interlocked keeps it distinct across
    /// threads, and the first Id is 1.
    /// </summary>
    private static int _Count;
    
    /// <summary>
    /// Gets the http client.
    /// </summary>
    public HttpClient HttpClient { get; }

    /// <summary>
    /// gets the id of this instance
    /// </summary>
    public readonly int Id;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="LockedHttpClient"/> has a bearer token.
    /// </summary>
    public bool HasToken { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="LockedHttpClient"/> is locked.
    /// </summary>
    public bool Locked { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="LockedHttpClient"/> needs to be refreshed.
    /// </summary>
    public bool Refresh { get; set; }

    /// <summary>
    /// Gets or sets the use count for this instance
    /// </summary>
    public int UseCount { get; set; }

    /// <summary>
    /// constructor to create locked http client with an existing instance
    /// </summary>
    /// <param name="httpClient">The http client.</param>
    public LockedHttpClient(HttpClient httpClient)
    {
        // A null client is rejected here, so the pass-through calls below never see a null
        // HttpClient.
        this.HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        this.Id = Interlocked.Increment(ref _Count);
    }

    /// <summary>
    /// gets a byte array async request based upon uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<byte[]> GetByteArrayAsync(string requestUri)
    {
        // Each call goes straight to the wrapped client; its exceptions and cancellations reach
        // the caller unchanged.
        return this.HttpClient.GetByteArrayAsync(requestUri);
    }

    /// <summary>
    /// gets a stream async request based upon uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<Stream> GetStreamAsync(string requestUri)
    {
        return this.HttpClient.GetStreamAsync(requestUri);
    }

    /// <summary>
    /// gets a string async request based upon uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<string> GetStringAsync(string requestUri)
    {
        return this.HttpClient.GetStringAsync(requestUri);
    }

    /// <summary>
    /// gets a async request based upon uri 
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<HttpResponseMessage> GetAsync(Uri? requestUri)
    {
        return this.HttpClient.GetAsync(requestUri);
    }
    /// <summary>
    /// gets a async request based upon uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<HttpResponseMessage> GetAsync(string? requestUri)
    {
        return this.HttpClient.GetAsync(requestUri);
    }

    /// <summary>
    /// sends a post request with content to the associated uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    /// <param name="content">Content.</param>
    public Task<HttpResponseMessage> PostAsync(Uri? requestUri, HttpContent? content)
    {
        return this.HttpClient.PostAsync(requestUri, content);
    }

    /// <summary>
    /// sends a cancellable post request with content to the associated uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    /// <param name="content">Content.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task<HttpResponseMessage> PostAsync(Uri? requestUri, HttpContent? content, CancellationToken cancellationToken)
    {
        return this.HttpClient.PostAsync(requestUri, content, cancellationToken);
    }

    /// <summary>
    /// sends a delete request to the associated uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    public Task<HttpResponseMessage> DeleteAsync(Uri requestUri)
    {
        return this.HttpClient.DeleteAsync(requestUri);
    }

    /// <summary>
    /// sends a put request with content to the associated uri
    /// </summary>
    /// <param name="requestUri">Request URI.</param>
    /// <param name="content">Content.</param>
    public Task<HttpResponseMessage> PutAsync(Uri? requestUri, HttpContent? content)
    {
        return this.HttpClient.PutAsync(requestUri, content);
    }

    /// <summary>
    /// sends a send request
    /// </summary>
    /// <param name="request">Request.</param>
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        return this.HttpClient.SendAsync(request);
    }

    /// <summary>
    /// Gets the default request headers.
    /// </summary>
    /// <value>The default request headers.</value>
    public HttpRequestHeaders DefaultRequestHeaders => this.HttpClient.DefaultRequestHeaders;

    /// <summary>
    /// Interacts with Version
    /// </summary>
    public Version DefaultRequestVersion
    {
        // This changes the wrapped client itself, so every holder of that client sees the new
        // version.
        get => this.HttpClient.DefaultRequestVersion;
        set => this.HttpClient.DefaultRequestVersion = value;
    }

    /// <summary>
    /// Interacts with DefaultVersionPolicy
    /// </summary>
    public HttpVersionPolicy DefaultVersionPolicy
    {
        // Like DefaultRequestVersion, this writes through to the wrapped client.
        get => this.HttpClient.DefaultVersionPolicy;
        set => this.HttpClient.DefaultVersionPolicy = value;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Disposing this wrapper also disposes the HttpClient passed to the constructor, so that
        // client must not be used afterwards.
        HttpClient?.Dispose();

        // Locked is cleared after disposal; HasToken, Refresh and UseCount keep their last values.
        this.Locked = false;

        GC.SuppressFinalize(this);
    }
}
