/*
 * Reads named claims from JWT strings through one shared JwtSecurityTokenHandler, which parses the
 * token without validating its signature or lifetime.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Lightning.MAUI.Core.Helpers;

public static class TokenHelper
{
    public const string ALIAS_CLAIM = "Alias";
    public const string USER_STATUS_CLAIM = "UserStatus";
    public const string DEVICE_STATUS_CLAIM = "DeviceStatus";
    public const string MAIN_DEVICE_CLAIM = "IsMainDevice";
    public const string IDLE_TIME_CLAIM = "IdleTime";

    public const string INVALID_GRANT_ERROR = "invalid_grant";
    public const string INVALID_CREDENTIALS_ERROR_DESCRIPTION = "Invalid credentials.";

    private static readonly JwtSecurityTokenHandler _TokenHandler;

    static TokenHelper()
    {
        _TokenHandler = new JwtSecurityTokenHandler();
    }

    public static Claim GetClaim(string token, string claimName)
    {
        // Text that is not a readable JWT throws FormatException, which TryGetClaim turns into
        // false.
        if (!_TokenHandler.CanReadToken(token))
            throw new FormatException("Can't read the token!");

        var readToken = _TokenHandler.ReadJwtToken(token);

        // Claim types are matched ignoring case, and the first match wins; when none matches, the
        // result is null despite the non-null assertion.
        return readToken.Claims.FirstOrDefault((Claim x) =>
            x.Type.Equals(claimName, StringComparison.InvariantCultureIgnoreCase))!;
    }

    public static bool TryGetClaim(string token, string claimName, out Claim claim)
    {
        try
        {
            claim = GetClaim(token, claimName);
            // Both an absent claim and any exception give false, with a null claim.
            return claim != null;
        }
        catch
        {
            claim = null;
            return false;
        }
    }
}
