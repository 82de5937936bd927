// Stands in for the Lightning.MAUI app's backend: the in-memory data of the stand-in server (accounts, tokens, claims, media, reports).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LightningServer;

/// <summary>A user account as the identity service keeps it.</summary>
public sealed class UserRecord
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
	public string Alias { get; set; } = "";
	/// <summary>A UserStatus name: New, AcceptTermsAndConditions, Active, ForgotPassword, ResetPassword, Locked, ...</summary>
	public string UserStatus { get; set; } = "Active";
	/// <summary>The DeviceStatus a device gets when it first signs in (New: it must enter the auth code).</summary>
	public string NewDeviceStatus { get; set; } = "Active";
	/// <summary>Minutes of inactivity before the app signs out (the IdleTime claim).</summary>
	public int IdleTime { get; set; } = 20;
	public string? AuthCode { get; set; }
	public bool TermsAccepted { get; set; }
	public string? MainDeviceId { get; set; }
	public Dictionary<string, DeviceRecord> Devices { get; set; } = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>The User model as the app reads it (UserXactId, UserEmail, UserName, UserRole...).</summary>
	public JObject Profile { get; set; } = new();
}

/// <summary>A device a user signed in from.</summary>
public sealed class DeviceRecord
{
	public string Status { get; set; } = "New";
	public string? Name { get; set; }
	public string? Firmware { get; set; }
}

/// <summary>A mail the server sent (auth code, temporary password, log files).</summary>
public sealed record MailRecord(string To, string Subject, string Body);

/// <summary>
/// Everything the stand-in server holds. Tables are lists of JSON objects in the app's wire form,
/// by name: ClaimStatus, Claim, AssetCategories, ClaimAssetCategories, MediaAssets, Logs, WorkCodes,
/// TneEntry, TrackingType, Tracking, TrackingNote, TrackingSubmit, ActivityLog, HoverJob,
/// ContentInventoryLog, ContentInventorySheetItem, DeviceRegistration, the inspection lookups
/// (Form, FormInput, FormInputType, FormLineOfBusiness, FormOption, FormOptionType, FormRule,
/// FormText, LineOfBusiness) and the claim inspection data (ClaimFormInput, ClaimInputResult,
/// ClaimResult). Lock <see cref="Gate"/> while reading or changing them from another thread.
/// </summary>
public sealed class Store
{
	#region Constants

	public const string ClientId = "lightning-maui";
	public const string ClientSecret = "lightning-maui-secret";
	public const string DuplicateTneMessage = "Description already exists. Please enter a new description to proceed";
	public const string SupportEmail = "support@claimsco.dev";
	private const string ISSUER = "lightning-server";
	private const string AUDIENCE = "webApi-mobile";

	#endregion

	private readonly Dictionary<string, (string Email, string DeviceId, string Sid)> _refreshTokens = new();
	private readonly HashSet<string> _revokedSessions = new();
	private readonly SymmetricSecurityKey _key = new(RandomNumberGenerator.GetBytes(32));
	private readonly JwtSecurityTokenHandler _handler = new() { MapInboundClaims = false };

	public object Gate { get; } = new();
	/// <summary>The server's own address; "{BaseUrl}" in any answer is replaced by it.</summary>
	public string BaseUrl { get; set; } = "";
	public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
	public List<UserRecord> Users { get; private set; } = new();
	public string TermsText { get; set; } = "";
	public JObject AppSettings { get; set; } = new();
	public Dictionary<string, List<JObject>> Tables { get; } = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>Uploaded file bytes by "{folder}/{file name}" (folder: the claim asset category id, or the log's id).</summary>
	public Dictionary<string, byte[]> Files { get; } = new(StringComparer.OrdinalIgnoreCase);
	public List<MailRecord> Mail { get; } = new();

	/// <summary>The table of that name, created empty when missing.</summary>
	public List<JObject> this[string table] => Tables.TryGetValue(table, out var rows) ? rows : Tables[table] = new();

	#region Loading

	/// <summary>Reads JSON keeping dates as the strings that were sent.</summary>
	public static JToken Parse(string json)
	{
		using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
		return JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
	}

	/// <summary>Builds a store from seed JSON: Users, TermsText, AppSettings and Tables.</summary>
	public static Store Load(string seedJson)
	{
		var seed = (JObject)Parse(seedJson);
		var store = new Store
		{
			Users = seed["Users"]?.ToObject<List<UserRecord>>() ?? new(),
			TermsText = (string?)seed["TermsText"] ?? "",
			AppSettings = seed["AppSettings"] as JObject ?? new(),
		};
		foreach (var table in (seed["Tables"] as JObject)?.Properties() ?? [])
			store.Tables[table.Name] = table.Value.Children<JObject>().ToList();
		return store;
	}

	#endregion

	#region Helpers

	public static bool Same(JToken? value, string? other) => string.Equals((string?)value, other, StringComparison.OrdinalIgnoreCase);

	public UserRecord? FindUser(string? email) => Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

	/// <summary>The claims assigned to the user.</summary>
	public IEnumerable<JObject> ClaimsOf(UserRecord user) => this["Claim"].Where(c => Same(c["AdjusterAlias"], user.Alias));

	public JObject? ClaimOf(UserRecord user, string? claimId) => ClaimsOf(user).FirstOrDefault(c => Same(c["Id"], claimId));

	/// <summary>Sets StatusId and ClaimStatus from the ClaimStatus table (Code as ClaimStatusId: 10 New ... 80 Reassigned).</summary>
	public void SetClaimStatus(JObject claim, int code)
	{
		var status = this["ClaimStatus"].First(s => (int)s["Code"]! == code);
		claim["StatusId"] = status["Id"];
		claim["ClaimStatus"] = status["Name"];
		claim["LastUpdateDate"] = Now();
	}

	public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

	/// <summary>The status the device has for this user; a device seen for the first time gets NewDeviceStatus.</summary>
	public DeviceRecord DeviceOf(UserRecord user, string deviceId)
	{
		if (!user.Devices.TryGetValue(deviceId, out var device))
			user.Devices[deviceId] = device = new DeviceRecord { Status = user.NewDeviceStatus };
		return device;
	}

	/// <summary>Records a mail and prints it, as the server would send it.</summary>
	public void Send(string to, string subject, string body)
	{
		Mail.Add(new MailRecord(to, subject, body));
		Console.WriteLine($"[mail] to {to}: {subject}: {body}");
	}

	#endregion

	#region Tokens

	/// <summary>Issues an access token (JWT with the claims the app reads) and a refresh token.</summary>
	public JObject IssueTokens(UserRecord user, string deviceId, string? sid = null)
	{
		var device = DeviceOf(user, deviceId);
		if (device.Status == "Active" && user.MainDeviceId == null)
			user.MainDeviceId = deviceId;
		sid ??= Guid.NewGuid().ToString("N");
		var now = DateTime.UtcNow;
		var claims = new[]
		{
			new Claim(JwtRegisteredClaimNames.Sub, (string?)user.Profile["Id"] ?? user.Email),
			new Claim(JwtRegisteredClaimNames.Email, user.Email),
			new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
			new Claim(JwtRegisteredClaimNames.Sid, sid),
			new Claim("name", (string?)user.Profile["UserName"] ?? user.Alias),
			new Claim("Alias", user.Alias),
			new Claim("UserStatus", user.UserStatus),
			new Claim("DeviceStatus", device.Status),
			new Claim("IsMainDevice", string.Equals(user.MainDeviceId, deviceId, StringComparison.OrdinalIgnoreCase) ? "true" : "false"),
			new Claim("IdleTime", user.IdleTime.ToString()),
			new Claim("deviceId", deviceId),
		};
		var token = new JwtSecurityToken(ISSUER, AUDIENCE, claims, now, now + TokenLifetime, new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
		var refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
		_refreshTokens[refresh] = (user.Email, deviceId, sid);
		return new JObject
		{
			["access_token"] = _handler.WriteToken(token),
			["refresh_token"] = refresh,
			["expires_in"] = (int)TokenLifetime.TotalSeconds,
			["token_type"] = "Bearer",
			["scope"] = "webApi-mobile openid offline_access",
		};
	}

	/// <summary>Uses up a refresh token and issues new tokens for the same session; null when it is unknown or revoked.</summary>
	public JObject? Refresh(string? refreshToken, string? deviceId)
	{
		if (refreshToken == null || !_refreshTokens.Remove(refreshToken, out var grant) || _revokedSessions.Contains(grant.Sid))
			return null;
		var user = FindUser(grant.Email);
		return user == null ? null : IssueTokens(user, string.IsNullOrEmpty(deviceId) ? grant.DeviceId : deviceId, grant.Sid);
	}

	/// <summary>Revokes the session of an access or refresh token.</summary>
	public void Revoke(string? token)
	{
		if (string.IsNullOrEmpty(token))
			return;
		string? sid = null;
		if (_refreshTokens.Remove(token, out var grant))
			sid = grant.Sid;
		else if (_handler.CanReadToken(token))
			sid = _handler.ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.Sid)?.Value;
		if (sid == null)
			return;
		_revokedSessions.Add(sid);
		foreach (var key in _refreshTokens.Where(r => r.Value.Sid == sid).Select(r => r.Key).ToList())
			_refreshTokens.Remove(key);
	}

	/// <summary>The user of a valid, unexpired, unrevoked "Bearer" token; null otherwise.</summary>
	public UserRecord? Authenticate(string? authorization)
	{
		if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
			return null;
		try
		{
			_handler.ValidateToken(authorization[7..].Trim(), new TokenValidationParameters
			{
				ValidIssuer = ISSUER,
				ValidAudience = AUDIENCE,
				IssuerSigningKey = _key,
				ClockSkew = TimeSpan.Zero,
			}, out var validated);
			var jwt = (JwtSecurityToken)validated;
			if (_revokedSessions.Contains(jwt.Claims.First(c => c.Type == JwtRegisteredClaimNames.Sid).Value))
				return null;
			return FindUser(jwt.Claims.First(c => c.Type == JwtRegisteredClaimNames.Email).Value);
		}
		catch (Exception)
		{
			return null;
		}
	}

	#endregion
}
