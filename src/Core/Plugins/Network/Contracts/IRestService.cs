using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Plugins.Network.Contracts;

/// <summary>
/// Sends JSON and multipart requests to "{BaseUrl}/{url}" with the current bearer token. A 401 or 403
/// refreshes the session through <see cref="SessionRefresh"/> and retries within the given budget,
/// then throws <see cref="Exceptions.DeniedException"/>.
/// </summary>
public interface IRestService
{
    /// <summary>
    /// The API root, without a trailing slash.
    /// </summary>
    string BaseUrl { get; }

    /// <summary>
    /// The current access token, or null when signed out.
    /// </summary>
    string AuthToken { get; }

    INetworkConfig Configuration { get; }

    /// <summary>
    /// Exchanges a refresh token for (access token, refresh token, expiry in Unix seconds); null turns
    /// refreshing off.
    /// </summary>
    Func<string, Task<ServiceResult<(string, string, long)>>> SessionRefresh { get; set; }

    /// <summary>
    /// True when a refresh token is held and the access token is expired or about to expire.
    /// </summary>
    bool ShouldRefreshToken { get; }

    void ResetTokens(string accessToken, string refreshToken, long expiresAt);

    Task<bool> TokenRefresh(bool force);

    Task<T> GetAsync<T>(string url);

    Task<T> GetAsync<T>(int roleLevel, string url);

    Task<TR> PostAsync<TR, TB>(string url, TB body);

    Task<TR> PostAsync<TR, TB>(string url, TB body, int retries);

    /// <summary>
    /// Posts without a body.
    /// </summary>
    Task<TR> PostAsync<TR>(string url, int roleLevel = 1);

    Task<TR> PutAsync<TR, TB>(string url, TB body);

    Task<TR> DeleteAsync<TR>(string url);

    /// <summary>
    /// Sends DELETE with a JSON body.
    /// </summary>
    Task<TR> DeleteAsync<TR, TB>(string url, TB body);

    /// <summary>
    /// Reads raw bytes. A public url is absolute and sent without the token.
    /// </summary>
    Task<ServiceResult<byte[]>> GetBytesAsync(string url, bool publicUrl = false);

    Task<T> PostFormMultipartFileAndFormAsync<T>(string url, string fileKey, Dictionary<string, byte[]> files, Dictionary<string, string> form);

    Task<T> PutFormMultipartFileAndFormAsync<T>(string url, string fileKey, Dictionary<string, byte[]> files, Dictionary<string, string> form, string boundary);

    Task<T> PutFormMultipartAsync<T>(string url, Dictionary<string, string> form, string boundary);
}
