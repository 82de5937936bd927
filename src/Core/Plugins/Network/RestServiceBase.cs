/*
 * Sends the app's REST calls through one client. Each public method builds a request factory and
 * hands it to SendJsonAsync, or for bytes straight to SendAsync. SendAsync refreshes the access
 * token when it is within a minute of expiry, adds the bearer header, and on a 401 or 403
 * refreshes and resends while the retry budget lasts, then throws DeniedException. TokenRefresh
 * runs behind one semaphore, so refresh-token exchanges happen one at a time, and ResetTokens
 * writes the new tokens back into the configuration.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Plugins.Network.Exceptions;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Serialization;

namespace Lightning.MAUI.Core.Plugins.Network;

/// <inheritdoc />
/// <summary>
/// REST calls against <see cref="INetworkConfig.BaseUrl"/>, read on every call. The tokens live in
/// <see cref="INetworkConfig.AuthToken"/> and <see cref="INetworkConfig.RefreshToken"/>.
/// </summary>
public class RestServiceBase : IRestService
{
    #region Constants

    /// <summary>
    /// Scheme name placed in the Authorization header.
    /// </summary>
    private const string BEARER = "Bearer";

    /// <summary>
    /// The access token is refreshed this many seconds before it expires.
    /// </summary>
    private const long REFRESH_MARGIN_SECONDS = 60;

    #endregion Constants

    #region Private Properties

    /// <summary>
    /// One client for the service's lifetime, created in the constructor; its HttpClient is reached
    /// only to set the timeout.
    /// </summary>
    private readonly LockedHttpClient _httpClient;
    /// <summary>
    /// Lets one refresh run at a time. Callers that wait usually find the token fresh under the
    /// non-forced check and return without a server call.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);
    /// <summary>
    /// Expiry in Unix seconds, read and written through Interlocked because request threads and
    /// refreshes touch it at once. It starts at 0, so while a refresh token is held,
    /// ShouldRefreshToken stays true until ResetTokens sets a real expiry.
    /// </summary>
    private long _expiresAt;

    #endregion Private Properties

    #region Constructor

    /// <summary>
    /// Builds the service over the registered network settings and one client from the factory.
    /// </summary>
    public RestServiceBase(INetworkConfig configuration, IHttpClientFactory httpClientFactory)
    {
        Configuration = configuration;
        _httpClient = new LockedHttpClient(httpClientFactory.CreateClient());
        // Timeout is in seconds; zero or a negative value leaves the client's default.
        if (configuration.Timeout > 0)
        {
            _httpClient.HttpClient.Timeout = TimeSpan.FromSeconds(configuration.Timeout);
        }
    }

    #endregion Constructor

    #region Tokens

    public INetworkConfig Configuration { get; }

    /// <summary>
    /// The trailing slash is trimmed so MakeUrl adds exactly one: "root/" with "a/b" gives
    /// "root/a/b". A null BaseUrl stays null, and MakeUrl then gives "/a/b".
    /// </summary>
    public string BaseUrl => Configuration.BaseUrl?.TrimEnd('/');

    public string AuthToken => Configuration.AuthToken;

    public Func<string, Task<ServiceResult<(string, string, long)>>> SessionRefresh { get; set; }

    /// <summary>
    /// Example: with expiry 1000, a refresh is due from 940 (1000 − 60) onward. It is always false
    /// without a refresh token.
    /// </summary>
    public bool ShouldRefreshToken => !string.IsNullOrEmpty(Configuration.RefreshToken)
        && DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= Interlocked.Read(ref _expiresAt) - REFRESH_MARGIN_SECONDS;

    /// <summary>
    /// Writes the tokens into the shared configuration, so AuthToken and later refreshes see them
    /// at once; expiresAt is in Unix seconds.
    /// </summary>
    public void ResetTokens(string accessToken, string refreshToken, long expiresAt)
    {
        Configuration.AuthToken = accessToken;
        Configuration.RefreshToken = refreshToken;
        Interlocked.Exchange(ref _expiresAt, expiresAt);
    }

    public async Task<bool> TokenRefresh(bool force)
    {
        await _refreshLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Without force, a token that another caller refreshed while this one waited for the
            // lock counts as success with no server call.
            if (!force && !ShouldRefreshToken)
            {
                return true;
            }

            // Read once: the auth service may turn refreshing off while this runs.
            var sessionRefresh = SessionRefresh;
            if (sessionRefresh == null || string.IsNullOrEmpty(Configuration.RefreshToken))
            {
                return false;
            }

            var result = await sessionRefresh(Configuration.RefreshToken).ConfigureAwait(false);
            // A null result or any status other than Success returns false and keeps the old
            // tokens.
            if (result?.Status != ServiceResultStatus.Success)
            {
                return false;
            }

            var (accessToken, refreshToken, expiresAt) = result.Payload;
            ResetTokens(accessToken, refreshToken, expiresAt);
            return true;
        }
        finally
        {
            // Released in finally so an exception from sessionRefresh cannot leave the semaphore
            // held and block every later refresh.
            _refreshLock.Release();
        }
    }

    #endregion Tokens

    #region JSON

    public Task<T> GetAsync<T>(string url)
    {
        // The roleLevel value becomes the retry budget of SendJsonAsync, so the default of 1
        // allows one resend after a 401 or 403.
        return GetAsync<T>(1, url);
    }

    public Task<T> GetAsync<T>(int roleLevel, string url)
    {
        return SendJsonAsync<T>(() => new HttpRequestMessage(HttpMethod.Get, MakeUrl(url)), roleLevel);
    }

    public Task<TR> PostAsync<TR, TB>(string url, TB body)
    {
        return PostAsync<TR, TB>(url, body, 1);
    }

    public Task<TR> PostAsync<TR, TB>(string url, TB body, int retries)
    {
        // The request comes from a factory because an HttpRequestMessage can be sent only once.
        // Each retry calls it again, which builds a new message and serializes the body again.
        return SendJsonAsync<TR>(() => new HttpRequestMessage(HttpMethod.Post, MakeUrl(url)) { Content = ToJson(body) }, retries);
    }

    public Task<TR> PostAsync<TR>(string url, int roleLevel = 1)
    {
        return SendJsonAsync<TR>(() => new HttpRequestMessage(HttpMethod.Post, MakeUrl(url)), roleLevel);
    }

    public Task<TR> PutAsync<TR, TB>(string url, TB body)
    {
        return SendJsonAsync<TR>(() => new HttpRequestMessage(HttpMethod.Put, MakeUrl(url)) { Content = ToJson(body) }, 1);
    }

    public Task<TR> DeleteAsync<TR>(string url)
    {
        return SendJsonAsync<TR>(() => new HttpRequestMessage(HttpMethod.Delete, MakeUrl(url)), 1);
    }

    public Task<TR> DeleteAsync<TR, TB>(string url, TB body)
    {
        return SendJsonAsync<TR>(() => new HttpRequestMessage(HttpMethod.Delete, MakeUrl(url)) { Content = ToJson(body) }, 1);
    }

    #endregion JSON

    #region Bytes and multipart

    public async Task<ServiceResult<byte[]>> GetBytesAsync(string url, bool publicUrl = false)
    {
        // A public URL is used as given and sent without a token or refresh. With authorize false,
        // a 401 or 403 comes back as a failure result instead of a DeniedException.
        using var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, publicUrl ? url : MakeUrl(url)), 1, !publicUrl).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The message is the numeric status and the reason, for example "404 Not Found".
            return ServiceResult.Failure<byte[]>($"{(int)response.StatusCode} {response.ReasonPhrase}");
        }

        return ServiceResult.Success(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
    }

    public Task<T> PostFormMultipartFileAndFormAsync<T>(string url, string fileKey, Dictionary<string, byte[]> files, Dictionary<string, string> form)
    {
        // A null boundary lets MultipartFormDataContent generate its own.
        return SendJsonAsync<T>(() => new HttpRequestMessage(HttpMethod.Post, MakeUrl(url)) { Content = ToMultipart(fileKey, files, form, null) }, 1);
    }

    public Task<T> PutFormMultipartFileAndFormAsync<T>(string url, string fileKey, Dictionary<string, byte[]> files, Dictionary<string, string> form, string boundary)
    {
        return SendJsonAsync<T>(() => new HttpRequestMessage(HttpMethod.Put, MakeUrl(url)) { Content = ToMultipart(fileKey, files, form, boundary) }, 1);
    }

    public Task<T> PutFormMultipartAsync<T>(string url, Dictionary<string, string> form, string boundary)
    {
        return SendJsonAsync<T>(() => new HttpRequestMessage(HttpMethod.Put, MakeUrl(url)) { Content = ToMultipart(null, null, form, boundary) }, 1);
    }

    #endregion Bytes and multipart

    #region Private methods

    private string MakeUrl(string relativeUrl)
    {
        return $"{BaseUrl}/{relativeUrl}";
    }

    private static StringContent ToJson<TB>(TB body)
    {
        return new StringContent(Serializer.Serialize(body), Encoding.UTF8, Constants.CONTENT_TYPE);
    }

    /// <summary>
    /// Each file goes under <paramref name="fileKey"/> with its dictionary key as file name; null form
    /// values are left out.
    /// </summary>
    private static MultipartFormDataContent ToMultipart(string fileKey, Dictionary<string, byte[]> files, Dictionary<string, string> form, string boundary)
    {
        var content = string.IsNullOrEmpty(boundary) ? new MultipartFormDataContent() : new MultipartFormDataContent(boundary);
        // Null dictionaries count as empty, so PutFormMultipartAsync can pass no files.
        foreach (var field in form ?? new Dictionary<string, string>())
        {
            if (field.Value != null)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
        }

        foreach (var file in files ?? new Dictionary<string, byte[]>())
        {
            var fileContent = new ByteArrayContent(file.Value);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Example: fileKey "photo" and files {"a.jpg": bytes} give a part named photo with
            // file name a.jpg.
            content.Add(fileContent, fileKey, file.Key);
        }

        return content;
    }

    private async Task<T> SendJsonAsync<T>(Func<HttpRequestMessage> createRequest, int retries)
    {
        using var response = await SendAsync(createRequest, retries, true).ConfigureAwait(false);
        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // An error status that has a body is still deserialized, so a server error payload reaches
        // the caller as T. Only an error with an empty body throws HttpRequestException, whose
        // StatusCode is set, so BaseClient maps it to Error rather than Offline.
        if (!response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(json))
        {
            response.EnsureSuccessStatusCode();
        }

        return Serializer.Deserialize<T>(json);
    }

    /// <summary>
    /// Sends the request, refreshing the token first when it is about to expire. On 401 or 403 it
    /// refreshes and sends again while <paramref name="retries"/> lasts, then throws
    /// <see cref="DeniedException"/>.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage> createRequest, int retries, bool authorize)
    {
        // attempt counts resends. With retries 1: attempt 0 is denied and the token refreshed,
        // attempt 1 is denied, 1 < 1 fails and it throws, so there are two sends at most. With
        // retries 0, the first denial throws.
        for (var attempt = 0; ; attempt++)
        {
            // The result is ignored: if the refresh fails, the old token is sent and a denial goes
            // down the retry path below.
            if (authorize && ShouldRefreshToken && SessionRefresh != null)
            {
                await TokenRefresh(false).ConfigureAwait(false);
            }

            // Captured before sending, so that after a denial a changed AuthToken shows that
            // another call has already refreshed.
            var token = authorize ? AuthToken : null;
            using var request = createRequest();
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(BEARER, token);
            }

            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            // Calls sent without authorization return every status, 401 and 403 included.
            if (response.StatusCode is not (HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden) || !authorize)
            {
                return response;
            }

            // Disposed here because this response never reaches the caller.
            response.Dispose();
            // Another call may have refreshed the token while this one was on the wire.
            if (attempt < retries && (token != AuthToken || await TokenRefresh(true).ConfigureAwait(false)))
            {
                continue;
            }

            // Reached once the budget is spent or a forced refresh fails.
            throw new DeniedException();
        }
    }

    #endregion Private methods
}
