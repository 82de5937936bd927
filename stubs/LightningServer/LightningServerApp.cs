// Stands in for the Lightning.MAUI app's backend: the HTTP routes the app's clients and AuthService call.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LightningServer;

/// <summary>
/// Builds the stand-in server. Every API answer is the envelope {"status","message","payload"}
/// (0 Success, 1 Failure, 2 Warning, 3 Error, 4 Conflict, 5 Offline, 6 PotentialDataLoss, 7 Denied).
/// Routes under "api/v1-claim/..." also answer without the "claim/" gateway prefix.
/// </summary>
public static class LightningServerApp
{
	private const string USERS = "user/api/v1-users";
	private const string CLAIM = "claim/api/v1-claim";
	private const string MEDIA = "media/api/v1-media";
	private const string INSPECTION = "inspection/api/v1-inspection";
	private const string TRACKING = "tracking/api/v1-tracking";
	private static readonly string[] _Lookups = ["Form", "FormInput", "FormInputType", "FormLineOfBusiness", "FormOption", "FormOptionType", "FormRule", "FormText", "LineOfBusiness"];
	private static readonly string[] _ClaimInspection = ["ClaimFormInput", "ClaimInputResult", "ClaimResult"];
	private static readonly byte[] _Icon = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	/// <summary>
	/// Builds the server bound to 127.0.0.1:<paramref name="port"/> (0 picks a free port; read it from
	/// <c>app.Urls</c> after start), seeded from <paramref name="seedPath"/> or from the built-in seed.json.
	/// </summary>
	public static WebApplication Build(int port, string? seedPath = null)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
		builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		builder.Services.AddSingleton(Store.Load(seedPath != null ? File.ReadAllText(seedPath) : ReadBuiltInSeed()));
		var app = builder.Build();
		var store = app.Services.GetRequiredService<Store>();
		app.Lifetime.ApplicationStarted.Register(() => store.BaseUrl = app.Urls.First().TrimEnd('/'));

		// The claim service answers with and without the gateway prefix; every API route needs a valid bearer token.
		app.Use(async (ctx, next) =>
		{
			var path = ctx.Request.Path.Value ?? "";
			if (path.StartsWith("/api/v1-claim/", StringComparison.OrdinalIgnoreCase))
				ctx.Request.Path = path = "/claim" + path;
			if (!IsAnonymous(path))
			{
				UserRecord? user;
				lock (store.Gate)
					user = store.Authenticate(ctx.Request.Headers.Authorization.ToString());
				if (user == null)
				{
					ctx.Response.StatusCode = 401;
					ctx.Response.ContentType = "application/json";
					await ctx.Response.WriteAsync("{\"status\":7,\"message\":\"Unauthorized\",\"payload\":null}");
					return;
				}
				ctx.Items["user"] = user;
			}
			await next();
		});
		app.UseRouting();

		MapAuth(app, store);
		MapUsers(app, store);
		MapClaims(app, store);
		MapMedia(app, store);
		MapInspection(app, store);
		MapTracking(app, store);
		return app;
	}

	/// <summary>The store of a server made by <see cref="Build"/>.</summary>
	public static Store GetStore(this WebApplication app) => app.Services.GetRequiredService<Store>();

	private static string ReadBuiltInSeed()
	{
		using var stream = typeof(LightningServerApp).Assembly.GetManifestResourceStream("LightningServer.seed.json")!;
		return new StreamReader(stream).ReadToEnd();
	}

	private static bool IsAnonymous(string path) =>
		path.Equals("/ping", StringComparison.OrdinalIgnoreCase)
		|| path.StartsWith("/user/connect/", StringComparison.OrdinalIgnoreCase)
		|| path.StartsWith("/icons/", StringComparison.OrdinalIgnoreCase)
		|| path.Equals($"/{USERS}/AppSettings", StringComparison.OrdinalIgnoreCase)
		|| (path.StartsWith($"/{USERS}/User/", StringComparison.OrdinalIgnoreCase) && path.EndsWith("/reset-password", StringComparison.OrdinalIgnoreCase));

	#region Answers

	private static IResult Env(Store store, int status, string? message, JToken? payload) =>
		Results.Content(new JObject { ["status"] = status, ["message"] = message, ["payload"] = payload }
			.ToString(Formatting.None).Replace("{BaseUrl}", store.BaseUrl), "application/json");

	private static IResult Ok(Store store, JToken? payload = null, string message = "Success") => Env(store, 0, message, payload);

	private static IResult Fail(Store store, string message, JToken? payload = null) => Env(store, 1, message, payload);

	private static UserRecord Me(HttpContext ctx) => (UserRecord)ctx.Items["user"]!;

	private static async Task<JToken> Body(HttpContext ctx) => Store.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());

	private static JArray Rows(IEnumerable<JObject> rows) => new(rows);

	private static string NewId() => Guid.NewGuid().ToString();

	/// <summary>Puts the row in the table in place of the one with the same Id, giving it an Id when it has none.</summary>
	private static JObject Upsert(List<JObject> table, JObject row, string idName = "Id")
	{
		if (string.IsNullOrEmpty((string?)row[idName]))
			row[idName] = NewId();
		table.RemoveAll(r => Store.Same(r[idName], (string?)row[idName]));
		table.Add(row);
		return row;
	}

	#endregion

	#region Auth (identity server)

	private static void MapAuth(WebApplication app, Store store)
	{
		app.MapGet("ping", () => Ok(store, "pong"));
		app.MapGet("icons/{name}", (string name) => Results.Bytes(_Icon, "image/png"));
		app.MapGet($"{USERS}/AppSettings", () => { lock (store.Gate) return Ok(store, store.AppSettings); });

		app.MapPost("user/connect/token", async (HttpContext ctx) =>
		{
			var form = await ctx.Request.ReadFormAsync();
			if (!ClientIsValid(ctx, form))
				return Results.Json(new { error = "invalid_client" }, statusCode: 401);
			string deviceId = form["deviceId"].ToString().ToLowerInvariant();
			lock (store.Gate)
			{
				switch (form["grant_type"].ToString())
				{
					case "password":
						var user = store.FindUser(form["username"]);
						if (user == null || user.Password != form["password"].ToString())
							return InvalidGrant("Invalid credentials.");
						// A device that holds a local lock reports it; the account takes it on.
						if (int.TryParse(form["UserStatus"], out var userStatus) && user.UserStatus == "Active")
							user.UserStatus = ((UserStatusName)userStatus).ToString();
						if (int.TryParse(form["DeviceStatus"], out var deviceStatus))
							store.DeviceOf(user, deviceId).Status = ((DeviceStatusName)deviceStatus).ToString();
						return Results.Text(store.IssueTokens(user, deviceId).ToString(Formatting.None), "application/json");
					case "refresh_token":
						var tokens = store.Refresh(form["refresh_token"], deviceId);
						return tokens == null ? InvalidGrant("Invalid refresh token.") : Results.Text(tokens.ToString(Formatting.None), "application/json");
					default:
						return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
				}
			}
		});

		app.MapPost("user/connect/revocation", async (HttpContext ctx) =>
		{
			var form = await ctx.Request.ReadFormAsync();
			if (!ClientIsValid(ctx, form))
				return Results.Json(new { error = "invalid_client" }, statusCode: 401);
			lock (store.Gate)
				store.Revoke(form["token"]);
			return Results.Ok();
		});
	}

	private static IResult InvalidGrant(string description) =>
		Results.Text(JsonConvert.SerializeObject(new { error = "invalid_grant", error_description = description }), "application/json", statusCode: 400);

	/// <summary>Client credentials from the Basic header, or from the form.</summary>
	private static bool ClientIsValid(HttpContext ctx, IFormCollection form)
	{
		string id = form["client_id"].ToString(), secret = form["client_secret"].ToString();
		var header = ctx.Request.Headers.Authorization.ToString();
		if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
		{
			var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
			(id, secret) = (Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
		}
		return id == Store.ClientId && secret == Store.ClientSecret;
	}

	private enum UserStatusName { Unknown, New, AcceptTermsAndConditions, Active, ForgotPassword, ResetPassword, Locked, SoftLocked, HardLocked, Deactivated }

	private enum DeviceStatusName { Unknown, New, Active, SoftLocked, HardLocked, RenewAuthCode }

	#endregion

	#region Users, devices, notifications

	private static void MapUsers(WebApplication app, Store store)
	{
		const string USER = $"{USERS}/User";
		app.MapGet(USER, (HttpContext ctx) => { lock (store.Gate) return Ok(store, Me(ctx).Profile); });
		app.MapGet($"{USER}/terms-and-conditions", () => { lock (store.Gate) return Ok(store, new JObject { ["Text"] = store.TermsText }); });

		app.MapPost($"{USER}/terms-and-conditions/{{accepted}}", (HttpContext ctx, string accepted) =>
		{
			lock (store.Gate)
			{
				var user = Me(ctx);
				user.TermsAccepted = bool.TryParse(accepted, out var yes) && yes;
				if (user.TermsAccepted && user.UserStatus == "AcceptTermsAndConditions")
					user.UserStatus = "Active";
				else if (!user.TermsAccepted && user.UserStatus == "Active")
					user.UserStatus = "AcceptTermsAndConditions";
				return Ok(store, true);
			}
		});

		app.MapGet($"{USER}/generate-code", (HttpContext ctx) =>
		{
			lock (store.Gate)
			{
				var user = Me(ctx);
				user.AuthCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
				store.Send(user.Email, "Your Lightning authorization code", user.AuthCode);
				return Ok(store, message: "A new authorization code was sent to your email.");
			}
		});

		app.MapPost($"{USER}/validate-code/{{code}}/device/{{deviceId}}", (HttpContext ctx, string code, string deviceId) =>
		{
			lock (store.Gate)
			{
				var user = Me(ctx);
				if (string.IsNullOrEmpty(user.AuthCode) || code != user.AuthCode)
					return Fail(store, "The authorization code is not valid.");
				store.DeviceOf(user, deviceId.ToLowerInvariant()).Status = "Active";
				user.MainDeviceId ??= deviceId.ToLowerInvariant();
				return Ok(store);
			}
		});

		app.MapPut($"{USER}/password", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			lock (store.Gate)
			{
				var user = Me(ctx);
				if ((string?)body["OldPassword"] != user.Password)
					return Fail(store, "The current password is not correct.");
				if (string.IsNullOrEmpty((string?)body["NewPassword"]))
					return Fail(store, "The new password is empty.");
				user.Password = (string)body["NewPassword"]!;
				if (user.UserStatus is "New" or "ForgotPassword" or "ResetPassword")
					user.UserStatus = "Active";
				return Ok(store);
			}
		});

		app.MapPost($"{USER}/{{email}}/reset-password", (string email) =>
		{
			lock (store.Gate)
			{
				var user = store.FindUser(email);
				if (user == null)
					return Fail(store, "No account has this email address.", false);
				user.Password = "Tmp#" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
				user.UserStatus = "ForgotPassword";
				store.Send(user.Email, "Your Lightning temporary password", user.Password);
				return Ok(store, true);
			}
		});

		app.MapPut($"{USERS}/Device/{{deviceId}}", async (HttpContext ctx, string deviceId) =>
		{
			var body = await Body(ctx);
			lock (store.Gate)
			{
				if (!Me(ctx).Devices.TryGetValue(deviceId, out var device))
					return Fail(store, "Device not found.");
				device.Name = (string?)body["name"];
				device.Firmware = (string?)body["firmware"];
				return Ok(store);
			}
		});

		app.MapPost("notification/api/v1-notification/device-register", async (HttpContext ctx) =>
		{
			if (await Body(ctx) is not JObject body)
				return Fail(store, "No device information.");
			lock (store.Gate)
			{
				body["Alias"] = Me(ctx).Alias;
				store["DeviceRegistration"].RemoveAll(r => Store.Same(r["handle"], (string?)body["handle"]));
				store["DeviceRegistration"].Add(body);
				return Ok(store);
			}
		});
	}

	#endregion

	#region Claims, time and expenses, activity log, documentation, hover, content inventory

	private static void MapClaims(WebApplication app, Store store)
	{
		IResult AllClaims(HttpContext ctx) { lock (store.Gate) return Ok(store, Rows(store.ClaimsOf(Me(ctx)))); }
		app.MapGet($"{CLAIM}/Claim", AllClaims);
		app.MapGet($"{CLAIM}/Claim/all", AllClaims);
		app.MapGet($"{CLAIM}/Claim/{{id}}", (HttpContext ctx, string id) =>
		{
			lock (store.Gate)
				return store.ClaimOf(Me(ctx), id) is { } claim ? Ok(store, claim) : Fail(store, "Claim not found.");
		});

		app.MapGet($"{CLAIM}/QuanoVel/GetCompanyDetails", () => { lock (store.Gate) return Ok(store, Rows(store["WorkCodes"])); });
		app.MapGet($"{CLAIM}/QuanoVel/{{id}}", (string id) =>
		{
			lock (store.Gate)
				return store["WorkCodes"].FirstOrDefault(w => Store.Same(w["CODE"], id)) is { } code ? Ok(store, code) : Fail(store, "Work code not found.");
		});
		app.MapPost($"{CLAIM}/QuanoVel/SaveTimeLine", async (HttpContext ctx) =>
		{
			var entries = (JArray)await Body(ctx);
			lock (store.Gate)
			{
				var results = new JArray();
				foreach (JObject entry in entries)
				{
					if (store["TneEntry"].Any(t => !Store.Same(t["Guid"], (string?)entry["Guid"]) && Store.Same(t["ClaimUniqueID"], (string?)entry["ClaimUniqueID"])
							&& Store.Same(t["WorkCode"], (string?)entry["WorkCode"]) && (string?)t["Description"] == (string?)entry["Description"]))
						return Fail(store, Store.DuplicateTneMessage);
					var error = SaveTne(store, Me(ctx), entry);
					results.Add(new JObject { ["Err_Flg"] = error == null ? "N" : "Y", ["Message"] = error ?? "Entry saved." });
				}
				return Ok(store, results);
			}
		});

		app.MapGet($"{CLAIM}/claim/GetActivityLog/{{claimId}}", (HttpContext ctx, string claimId) =>
		{
			lock (store.Gate)
				return store.ClaimOf(Me(ctx), claimId) == null ? Fail(store, "Claim not found.")
					: Ok(store, Rows(store["ActivityLog"].Where(l => Store.Same(l["ClaimId"], claimId))));
		});

		const string DOCUMENTATION = "documentation/api/v1-documentation/Documentation";
		app.MapPost($"{DOCUMENTATION}/GetPartialReport", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			lock (store.Gate)
			{
				var claim = store.ClaimOf(Me(ctx), (string?)body["ClaimId"]);
				if (claim == null)
					return Fail(store, "Claim not found.");
				var reports = (body["Reports"] as JObject)?.Properties().Where(p => p.Value.Type == JTokenType.Boolean && (bool)p.Value).Select(p => p.Name).ToList() ?? [];
				if (reports.Count == 0)
					return Fail(store, "No report was selected.");
				AddActivity(store, claim, "Partial Report", reports);
				return Ok(store, message: "The partial report is being generated.");
			}
		});
		app.MapGet($"{DOCUMENTATION}/{{claimId}}", (HttpContext ctx, string claimId) =>
		{
			lock (store.Gate)
			{
				var claim = store.ClaimOf(Me(ctx), claimId);
				if (claim == null)
					return Fail(store, "Claim not found.");
				var formIds = store["ClaimResult"].Where(r => Store.Same(r["ClaimId"], claimId)).Select(r => (string?)r["FormId"]).ToList();
				var names = store["Form"].Where(f => formIds.Any(id => Store.Same(f["Id"], id))).Select(f => (string)f["Description"]!).ToList();
				AddActivity(store, claim, "Full Report", names.Count > 0 ? names : new List<string> { "Field Report" });
				store.SetClaimStatus(claim, 40);
				if (claim["FirstReportDate"]?.Type is null or JTokenType.Null)
					claim["FirstReportDate"] = Store.Now();
				return Ok(store, message: "The report is being generated.");
			}
		});

		app.MapPost($"{CLAIM}/Hover/{{claimId}}/{{reportType:int}}", (HttpContext ctx, string claimId, int reportType) =>
		{
			lock (store.Gate)
			{
				var claim = store.ClaimOf(Me(ctx), claimId);
				if (claim == null)
					return Fail(store, "Claim not found.");
				if (reportType is not (2 or 3 or 8))
					return Fail(store, "Unknown Hover report type.");
				var job = store["HoverJob"].FirstOrDefault(j => Store.Same(j["ClaimId"], claimId) && (int)j["ReportType"]! == reportType);
				if (job == null)
				{
					var id = NewId();
					job = Upsert(store["HoverJob"], new JObject { ["Id"] = id, ["ClaimId"] = claim["Id"], ["ReportType"] = reportType, ["CreatedDate"] = Store.Now(),
						["HoverDeepLink"] = $"hover://capture/job/{id}?claim={claim["ClaimNo"]}&type={reportType}" });
				}
				return Ok(store, job["HoverDeepLink"]);
			}
		});

		const string CONTENTS = $"{CLAIM}/contentinventory";
		app.MapPost($"{CONTENTS}/InsertContentInventory", async (HttpContext ctx) =>
		{
			var items = ((JArray)await Body(ctx)).Children<JObject>().ToList();
			lock (store.Gate)
			{
				if (items.Count == 0)
					return Fail(store, "No items to submit.");
				if (items.FirstOrDefault(i => store.ClaimOf(Me(ctx), (string?)i["ClaimId"]) == null) is { } orphan)
					return Fail(store, $"Claim not found: {orphan["ClaimId"]}.");
				var groups = new List<string>();
				foreach (var claimItems in items.GroupBy(i => ((string)i["ClaimId"]!).ToLowerInvariant()))
				{
					var groupId = NewId();
					groups.Add(groupId);
					foreach (var item in claimItems)
						store["ContentInventorySheetItem"].Add(((JObject)item.DeepClone()).With("ContentInventoryDataId", groupId));
					store["ContentInventoryLog"].Add(new JObject
					{
						["ClaimId"] = claimItems.First()["ClaimId"],
						["SubmissionDateTime"] = DateTime.UtcNow.ToString("dd/MM/yyyy hh:mmtt", CultureInfo.InvariantCulture),
						["ContentInventories"] = new JArray(claimItems.Select(i => new JObject { ["ItemName"] = i["ItemName"], ["Quantity"] = i["Quantity"], ["LocationByRoom"] = i["LocationByRoom"] })),
						["ContentInventoryDataId"] = groupId,
					});
				}
				return Ok(store, string.Join(",", groups));
			}
		});
		app.MapGet($"{CONTENTS}/GetContentInventoryLogs/{{claimId}}", (HttpContext ctx, string claimId) =>
		{
			lock (store.Gate)
				return store.ClaimOf(Me(ctx), claimId) == null ? Fail(store, "Claim not found.")
					: Ok(store, Rows(store["ContentInventoryLog"].Where(l => Store.Same(l["ClaimId"], claimId))));
		});
		app.MapGet($"{CONTENTS}/GetContentInventoryReportStatus/{{claimId}}/{{groupId}}", (HttpContext ctx, string claimId, string groupId) =>
		{
			lock (store.Gate)
				return store["ContentInventoryLog"].Any(l => Store.Same(l["ClaimId"], claimId) && Store.Same(l["ContentInventoryDataId"], groupId)) && store.ClaimOf(Me(ctx), claimId) != null
					? Ok(store, 2) : Fail(store, "Submission not found.", 0);
		});
	}

	/// <summary>Checks a time/notes/expense entry against its claim and work code and keeps it; the error text when it is refused.</summary>
	private static string? SaveTne(Store store, UserRecord user, JObject entry)
	{
		var claim = store.ClaimsOf(user).FirstOrDefault(c => Store.Same(c["ClaimUniqueID"], (string?)entry["ClaimUniqueID"]));
		if (claim == null)
			return "Claim not found.";
		var code = store["WorkCodes"].FirstOrDefault(w => Store.Same(w["CODE"], (string?)entry["WorkCode"]));
		if (code == null)
			return $"Unknown activity code {entry["WorkCode"]}.";
		var value = (string?)code["COD_TYP"] switch { "HRS" => (decimal?)entry["Hours"], "QTY" => (decimal?)entry["Quantity"], _ => (decimal?)entry["Amount"] } ?? 0;
		if (value < (decimal)code["MIN_AMT"]! || value > (decimal)code["MAX_AMT"]!)
			return $"The value must be between {code["MIN_AMT"]} and {code["MAX_AMT"]}.";
		if ((string?)code["DESC_FLG"] == "Y" && string.IsNullOrWhiteSpace((string?)entry["Description"]))
			return "A description is required for this activity code.";
		entry["AdjusterAlias"] = user.Alias;
		Upsert(store["TneEntry"], entry, "Guid");
		// The claim-date activity codes update the claim.
		switch ((string?)entry["WorkCode"])
		{
			case "703":
				claim["FirstContactDate"] = claim["FirstContactDateLocal"] = entry["TransactionDate"];
				if (Store.Same(claim["StatusId"], (string?)store["ClaimStatus"].First(s => (int)s["Code"]! == 10)["Id"]))
					store.SetClaimStatus(claim, 20);
				break;
			case "704":
				claim["InspectionDate"] = entry["TransactionDate"];
				break;
			case "705":
				claim["GrossInitialEstimate"] = entry["Amount"];
				claim["LastGIEUpdatedDate"] = entry["TransactionDate"];
				claim["IsGIEFromCTABSE"] = false;
				break;
		}
		claim["LastUpdateDate"] = Store.Now();
		return null;
	}

	private static void AddActivity(Store store, JObject claim, string reportType, IEnumerable<string> reportNames)
	{
		var now = Store.Now();
		foreach (var name in reportNames)
			store["ActivityLog"].Add(new JObject { ["Id"] = NewId(), ["ClaimId"] = claim["Id"], ["SubmissionDate"] = now, ["ReportType"] = reportType, ["ReportName"] = name });
	}

	private static JObject With(this JObject row, string name, JToken value)
	{
		row[name] = value;
		return row;
	}

	#endregion

	#region Media, asset categories, logs

	private static void MapMedia(WebApplication app, Store store)
	{
		app.MapGet($"{MEDIA}/MediaAssets", (HttpContext ctx) =>
		{
			var categoryIds = ctx.Request.Query["ClaimAssetCategoryIds"].Select(v => v!).ToList();
			var withContents = ctx.Request.Query["includeContentInventoryMedia"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
			lock (store.Gate)
			{
				var user = Me(ctx);
				var mine = store["ClaimAssetCategories"].Where(c => store.ClaimOf(user, (string?)c["ClaimId"]) != null).Select(c => (string)c["Id"]!).ToHashSet(StringComparer.OrdinalIgnoreCase);
				return Ok(store, Rows(store["MediaAssets"].Where(a =>
					(Store.Same(a["AdjusterAlias"], user.Alias) || mine.Contains((string)a["ClaimAssetCategoryId"]!))
					&& (categoryIds.Count == 0 || categoryIds.Any(id => Store.Same(a["ClaimAssetCategoryId"], id)))
					&& (withContents || ((int?)a["ReportFlags"] & 8) is null or 0))));
			}
		});

		app.MapGet($"{MEDIA}/MediaAssets/exists", (HttpContext ctx) =>
		{
			lock (store.Gate)
				return Ok(store, new JArray(ctx.Request.Query["id"].Where(id => !string.IsNullOrEmpty(id)).Where(id =>
					store["MediaAssets"].FirstOrDefault(a => Store.Same(a["Id"], id)) is not { } asset
					|| !store.Files.ContainsKey($"{asset["ClaimAssetCategoryId"]}/{asset["FileName"]}"))));
		});

		app.MapGet($"{MEDIA}/MediaAssets/download", (string claimAssetCategoryId, string filename, string? type) =>
		{
			lock (store.Gate)
			{
				if (string.Equals(type, "Json", StringComparison.OrdinalIgnoreCase))
					return store["MediaAssets"].FirstOrDefault(a => Store.Same(a["ClaimAssetCategoryId"], claimAssetCategoryId) && Store.Same(a["FileName"], filename)) is { } asset
						? Results.Bytes(Encoding.UTF8.GetBytes(asset.ToString(Formatting.None)), "application/json") : Results.NotFound();
				return store.Files.TryGetValue($"{claimAssetCategoryId}/{filename}", out var bytes) ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound();
			}
		});

		app.MapPost($"{MEDIA}/MediaAssets", (Delegate)((HttpContext ctx) => SaveAsset(ctx, store, true)));
		app.MapPut($"{MEDIA}/MediaAssets", (Delegate)((HttpContext ctx) => SaveAsset(ctx, store, false)));

		app.MapPut($"{MEDIA}/MediaAssets/all", async (HttpContext ctx) =>
		{
			var assets = (JArray)await Body(ctx);
			lock (store.Gate)
			{
				var missing = 0;
				foreach (JObject asset in assets)
				{
					var stored = store["MediaAssets"].FirstOrDefault(a => Store.Same(a["Id"], (string?)asset["Id"]));
					if (stored == null) { missing++; continue; }
					asset.Remove("AdjusterAlias");
					asset.Remove("Url");
					stored.Merge(asset, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
				}
				return missing == 0 ? Ok(store, true) : Fail(store, $"{missing} media asset(s) not found.", false);
			}
		});

		app.MapDelete($"{MEDIA}/MediaAssets/{{id}}", (string id) =>
		{
			lock (store.Gate)
			{
				var asset = store["MediaAssets"].FirstOrDefault(a => Store.Same(a["Id"], id));
				if (asset == null)
					return Fail(store, "Media asset not found.");
				store["MediaAssets"].Remove(asset);
				store.Files.Remove($"{asset["ClaimAssetCategoryId"]}/{asset["FileName"]}");
				store.Files.Remove($"{asset["ClaimAssetCategoryId"]}/{asset["ThumbnailFilename"]}");
				return Ok(store);
			}
		});

		app.MapGet($"{MEDIA}/AssetCategories", () => { lock (store.Gate) return Ok(store, Rows(store["AssetCategories"])); });
		app.MapGet($"{MEDIA}/ClaimAssetCategories", (HttpContext ctx, string? claimId) =>
		{
			lock (store.Gate)
				return store.ClaimOf(Me(ctx), claimId) == null ? Fail(store, "Claim not found.")
					: Ok(store, Rows(store["ClaimAssetCategories"].Where(c => Store.Same(c["ClaimId"], claimId))));
		});
		app.MapPost($"{MEDIA}/ClaimAssetCategories", async (HttpContext ctx) =>
		{
			var category = (JObject)await Body(ctx);
			lock (store.Gate)
				return store.ClaimOf(Me(ctx), (string?)category["ClaimId"]) == null ? Fail(store, "Claim not found.")
					: Ok(store, Upsert(store["ClaimAssetCategories"], category));
		});
		app.MapDelete($"{MEDIA}/ClaimAssetCategories/{{id}}", (string id) =>
		{
			lock (store.Gate)
				return store["ClaimAssetCategories"].RemoveAll(c => Store.Same(c["Id"], id)) > 0 ? Ok(store) : Fail(store, "Claim asset category not found.");
		});

		const string LOGS = "media/api/v1-logs/logs";
		app.MapPost(LOGS, async (HttpContext ctx) =>
		{
			var form = await ctx.Request.ReadFormAsync();
			var file = form.Files.FirstOrDefault();
			if (file == null)
				return Fail(store, "No file was sent.");
			var bytes = await ReadAll(file);
			lock (store.Gate)
			{
				var log = AssetFromForm(form);
				log["AdjusterAlias"] = Me(ctx).Alias;
				if (string.IsNullOrEmpty((string?)log["FileName"]))
					log["FileName"] = file.FileName;
				log["Size"] = bytes.Length;
				Upsert(store["Logs"], log);
				store.Files[$"{log["Id"]}/{log["FileName"]}"] = bytes;
				return Ok(store, log);
			}
		});
		app.MapPost($"{LOGS}/send", async (HttpContext ctx) =>
		{
			var body = await Body(ctx);
			lock (store.Gate)
			{
				var files = body["Files"]?.Children<JObject>().ToList() ?? [];
				if (files.Count == 0)
					return Fail(store, "No log file to send.");
				if (files.FirstOrDefault(f => !store["Logs"].Any(l => Store.Same(l["Id"], (string?)f["Id"]))) is { } missing)
					return Fail(store, $"The log file {missing["FileName"]} was not uploaded.");
				var to = string.Join(";", new[] { Store.SupportEmail, (string?)body["Recipients"] }.Where(r => !string.IsNullOrWhiteSpace(r)));
				store.Send(to, $"Lightning logs from {body["Adjuster"] ?? Me(ctx).Alias}", string.Join(", ", files.Select(f => (string?)f["FileName"])));
				return Ok(store);
			}
		});
	}

	/// <summary>Creates or replaces a media asset from a multipart form: its fields plus file parts named by FileName / ThumbnailFilename.</summary>
	private static async Task<IResult> SaveAsset(HttpContext ctx, Store store, bool create)
	{
		var form = await ctx.Request.ReadFormAsync();
		var files = new List<(string Name, byte[] Bytes)>();
		foreach (var file in form.Files)
			files.Add((file.FileName, await ReadAll(file)));
		lock (store.Gate)
		{
			var asset = AssetFromForm(form);
			if (string.IsNullOrEmpty((string?)asset["ClaimAssetCategoryId"]))
				return Fail(store, "ClaimAssetCategoryId is required.");
			if (string.IsNullOrEmpty((string?)asset["Id"]))
				asset["Id"] = NewId();
			var stored = store["MediaAssets"].FirstOrDefault(a => Store.Same(a["Id"], (string?)asset["Id"]));
			if (stored == null && !create)
				return Fail(store, "Media asset not found.");
			if (stored != null && files.Count == 0 && !Store.Same(stored["ClaimAssetCategoryId"], (string?)asset["ClaimAssetCategoryId"]))
				foreach (var name in new[] { (string?)stored["FileName"], (string?)stored["ThumbnailFilename"] })
					if (store.Files.Remove($"{stored["ClaimAssetCategoryId"]}/{name}", out var moved))
						store.Files[$"{asset["ClaimAssetCategoryId"]}/{name}"] = moved;
			foreach (var (name, bytes) in files)
				store.Files[$"{asset["ClaimAssetCategoryId"]}/{name}"] = bytes;
			asset["AdjusterAlias"] = (string?)stored?["AdjusterAlias"] ?? Me(ctx).Alias;
			if (stored != null)
				stored.Merge(asset, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
			else
				store["MediaAssets"].Add(stored = asset);
			stored["Url"] = $"{{BaseUrl}}/{MEDIA}/MediaAssets/download?claimAssetCategoryId={stored["ClaimAssetCategoryId"]}&filename={stored["FileName"]}&type=Body";
			return Ok(store, stored);
		}
	}

	private static async Task<byte[]> ReadAll(IFormFile file)
	{
		using var memory = new MemoryStream();
		await file.CopyToAsync(memory);
		return memory.ToArray();
	}

	/// <summary>A MediaAsset from flattened form fields, with its numbers typed again.</summary>
	private static JObject AssetFromForm(IFormCollection form)
	{
		var asset = new JObject();
		foreach (var (key, values) in form)
		{
			var text = values.ToString();
			asset[key] = key switch
			{
				"Size" => long.TryParse(text, out var size) ? size : 0L,
				"Order" or "ReportFlags" => int.TryParse(text, out var number) ? number : 0,
				"Timestamp" => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time.ToString("o") : JValue.CreateNull(),
				"Latitude" or "Longitude" => double.TryParse(text, CultureInfo.InvariantCulture, out var degrees) ? degrees : JValue.CreateNull(),
				_ => text.Length == 0 && key != "Description" ? JValue.CreateNull() : (JToken)text,
			};
		}
		return asset;
	}

	#endregion

	#region Inspection forms and claim inspection data

	private static void MapInspection(WebApplication app, Store store)
	{
		foreach (var name in _Lookups)
		{
			app.MapGet($"{INSPECTION}/{name}/all", () => { lock (store.Gate) return Ok(store, Rows(store[name])); });
			app.MapGet($"{INSPECTION}/{name}/{{id}}", (string id) =>
			{
				lock (store.Gate)
					return store[name].FirstOrDefault(r => Store.Same(r["Id"], id)) is { } row ? Ok(store, row) : Fail(store, $"{name} not found.");
			});
		}

		foreach (var name in _ClaimInspection)
		{
			var url = $"{INSPECTION}/{name}";
			IEnumerable<JObject> Mine(HttpContext ctx) => store[name].Where(r => store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) != null);
			IResult? Check(HttpContext ctx, IEnumerable<JObject> rows) =>
				rows.FirstOrDefault(r => store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) == null) is { } orphan ? Fail(store, $"Claim not found: {orphan["ClaimId"]}.") : null;
			async Task<IResult> Save(HttpContext ctx, bool many)
			{
				var body = await Body(ctx);
				List<JObject> rows = many ? body.Children<JObject>().ToList() : [(JObject)body];
				lock (store.Gate)
				{
					if (Check(ctx, rows) is { } failure)
						return failure;
					rows.ForEach(r => Upsert(store[name], r));
					return Ok(store);
				}
			}

			app.MapPost(url, (Delegate)((HttpContext ctx) => Save(ctx, false)));
			app.MapPut(url, (Delegate)((HttpContext ctx) => Save(ctx, false)));
			app.MapPost($"{url}/all", (Delegate)((HttpContext ctx) => Save(ctx, true)));
			app.MapPut($"{url}/all", (Delegate)((HttpContext ctx) => Save(ctx, true)));
			app.MapGet($"{url}/all", (HttpContext ctx) => { lock (store.Gate) return Ok(store, Rows(Mine(ctx))); });
			app.MapGet($"{url}/all/{{claimId}}", (HttpContext ctx, string claimId) =>
			{
				lock (store.Gate)
					return store.ClaimOf(Me(ctx), claimId) == null ? Fail(store, "Claim not found.") : Ok(store, Rows(store[name].Where(r => Store.Same(r["ClaimId"], claimId))));
			});
			app.MapGet($"{url}/{{id}}", (HttpContext ctx, string id) =>
			{
				lock (store.Gate)
					return Ok(store, Mine(ctx).FirstOrDefault(r => Store.Same(r["Id"], id)));
			});
			app.MapDelete(url, (HttpContext ctx, string id) =>
			{
				lock (store.Gate)
					return store[name].RemoveAll(r => Store.Same(r["Id"], id) && store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) != null) > 0 ? Ok(store) : Fail(store, $"{name} not found.");
			});
			app.MapDelete($"{url}/all", async (HttpContext ctx) =>
			{
				var ids = (await Body(ctx)).Select(t => (string?)t).ToHashSet(StringComparer.OrdinalIgnoreCase);
				lock (store.Gate)
				{
					store[name].RemoveAll(r => ids.Contains((string?)r["Id"]) && store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) != null);
					return Ok(store);
				}
			});
		}
	}

	#endregion

	#region Tracking

	private static void MapTracking(WebApplication app, Store store)
	{
		app.MapGet($"{TRACKING}/TrackingType/all", () => { lock (store.Gate) return Ok(store, Rows(store["TrackingType"])); });
		app.MapGet($"{TRACKING}/TrackingType/{{id}}", (string id) =>
		{
			lock (store.Gate)
				return store["TrackingType"].FirstOrDefault(r => Store.Same(r["Id"], id)) is { } row ? Ok(store, row) : Fail(store, "Tracking type not found.");
		});
		app.MapPost($"{TRACKING}/Tracking/submit", async (HttpContext ctx) =>
		{
			var items = ((JArray)await Body(ctx)).Children<JObject>().ToList();
			lock (store.Gate)
			{
				if (items.FirstOrDefault(i => store.ClaimOf(Me(ctx), (string?)i["ClaimId"]) == null) is { } orphan)
					return Fail(store, $"Claim not found: {orphan["ClaimId"]}.");
				store["TrackingSubmit"].AddRange(items);
				return Ok(store);
			}
		});

		foreach (var name in new[] { "Tracking", "TrackingNote" })
		{
			var url = $"{TRACKING}/{name}";
			IEnumerable<JObject> Mine(HttpContext ctx) => store[name].Where(r => store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) != null);
			async Task<IResult> Save(HttpContext ctx)
			{
				var row = (JObject)await Body(ctx);
				lock (store.Gate)
					return store.ClaimOf(Me(ctx), (string?)row["ClaimId"]) == null ? Fail(store, "Claim not found.") : Ok(store, Upsert(store[name], row));
			}

			app.MapPost(url, (Delegate)Save);
			app.MapPut(url, (Delegate)Save);
			app.MapGet(url, (HttpContext ctx) => { lock (store.Gate) return Ok(store, Rows(Mine(ctx))); });
			app.MapGet($"{url}/{{id}}", (HttpContext ctx, string id) =>
			{
				lock (store.Gate)
					return Mine(ctx).FirstOrDefault(r => Store.Same(r["Id"], id)) is { } row ? Ok(store, row) : Fail(store, $"{name} not found.");
			});
			app.MapDelete(url, (HttpContext ctx, string id) =>
			{
				lock (store.Gate)
					return store[name].RemoveAll(r => Store.Same(r["Id"], id) && store.ClaimOf(Me(ctx), (string?)r["ClaimId"]) != null) > 0 ? Ok(store) : Fail(store, $"{name} not found.");
			});
		}
	}

	#endregion
}
