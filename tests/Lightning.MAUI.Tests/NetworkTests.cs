/*
 * Tests the REST layer two ways: against an HttpListener on a free loopback port that records each
 * request and echoes a JSON body back, and against the fixture's backend through the app's own
 * clients after sign-in. It also covers attribute-driven validation, local storage of values,
 * files and secure entries, and the encryption helper. Listen returns a RestServiceBase bound to
 * that port along with the list of requests seen and the listener itself, which the caller
 * disposes or closes when done.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Plugins.Network;
using Lightning.MAUI.Core.Plugins.Validation;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Services.Clients;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// Issues 5 and 8: the REST layer against a local listener, the clients' error results, the
/// validation, local storage and encryption, and the app's clients against the backend stand-in.
/// </summary>
[Collection(AppCollection.Name)]
public class NetworkTests(AppFixture app)
{
	/// <summary>A request as the listener saw it.</summary>
	sealed record Seen(string Method, string Path, string Authorization, string ContentType, string Body);

	/// <summary>
	/// Answers each request with the envelope {status, payload: the request body}, or 401 when the
	/// bearer token is "expired".
	/// </summary>
	static (RestServiceBase Service, List<Seen> Seen, HttpListener Listener) Listen()
	{
		// Binding port 0 makes the operating system pick a free port; the probe is stopped at once
		// so the HttpListener can take that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var listener = new HttpListener();
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		var seen = new List<Seen>();
		// Requests are served one at a time on a background task until the listener stops.
		_ = Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				var context = await listener.GetContextAsync();
				var body = new StreamReader(context.Request.InputStream).ReadToEnd();
				var authorization = context.Request.Headers["Authorization"];
				// Locked because the test thread reads this list while the loop adds to it.
				lock (seen)
					seen.Add(new Seen(context.Request.HttpMethod, context.Request.Url!.AbsolutePath, authorization, context.Request.ContentType, body));
				// A 401 with an empty body is what makes the client run its token refresh.
				if (authorization == "Bearer expired")
					context.Response.StatusCode = 401;
				else
				{
					// The request body becomes the payload when it begins with '{', and null
					// otherwise; a body of {"Name":"roof"} gives
					// {"status":0,"payload":{"Name":"roof"}}, while a multipart body gives a null
					// payload.
					var json = Encoding.UTF8.GetBytes($"{{\"status\":0,\"payload\":{(body.StartsWith('{') ? body : "null")}}}");
					context.Response.ContentType = "application/json";
					await context.Response.OutputStream.WriteAsync(json);
				}
				context.Response.Close();
			}
		});
		return (new RestServiceBase(new NetworkConfiguration { BaseUrl = $"http://127.0.0.1:{port}/" }, new Factory()), seen, listener);
	}

	sealed class Factory : IHttpClientFactory
	{
		public HttpClient CreateClient(string name) => new();
	}

	[Fact]
	public async Task RestServiceSendsBearerAndJsonAndRefreshesAnExpiredToken()
	{
		var (rest, seen, listener) = Listen();
		using var _ = listener;
		// The expiry is an hour ahead, so the refresh below can only come from the 401 and not
		// from the token's age.
		rest.ResetTokens("expired", "refresh-1", DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds());
		var refreshedWith = new List<string>();
		rest.SessionRefresh = token =>
		{
			refreshedWith.Add(token);
			return Task.FromResult(ServiceResult.Success(("fresh", "refresh-2", DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds())));
		};

		var result = await rest.PostAsync<ServiceResult<Dictionary<string, string>>, object>("claim/api/v1/x", new { Name = "roof" });

		Assert.Equal("roof", result.Payload["Name"]);
		Assert.Equal(new[] { "refresh-1" }, refreshedWith);
		// Two requests are expected: the first with the expired token gets the 401, the refresh
		// runs once with "refresh-1", and the retry carries "fresh"; the stored refresh token then
		// becomes "refresh-2".
		Assert.Equal(new[] { "Bearer expired", "Bearer fresh" }, seen.Select(s => s.Authorization));
		Assert.Equal("/claim/api/v1/x", seen[1].Path);
		Assert.StartsWith("application/json", seen[1].ContentType);
		Assert.Equal("refresh-2", rest.Configuration.RefreshToken);
	}

	[Fact]
	public async Task RestServicePostsFilesAndFieldsAsMultipart()
	{
		var (rest, seen, listener) = Listen();
		using var _ = listener;
		rest.ResetTokens("token", null, 0);

		// The file part is named "file" and takes its file name from the dictionary key, and a
		// field whose value is null is expected to be left out of the body.
		await rest.PostFormMultipartFileAndFormAsync<ServiceResult>("media", "file",
			new Dictionary<string, byte[]> { ["photo.jpg"] = Encoding.ASCII.GetBytes("JPEGDATA") },
			new Dictionary<string, string> { ["Name"] = "Front", ["Skipped"] = null });

		var request = seen.Single();
		Assert.StartsWith("multipart/form-data", request.ContentType);
		Assert.Contains("name=file; filename=photo.jpg", request.Body);
		Assert.Contains("JPEGDATA", request.Body);
		Assert.Contains("Front", request.Body);
		Assert.DoesNotContain("Skipped", request.Body);
	}

	[Theory]
	[InlineData(true, ServiceResultStatus.Failure)]
	[InlineData(false, ServiceResultStatus.Offline)]
	public async Task AFailedCallBecomesAFailedResult(bool reachable, ServiceResultStatus expected)
	{
		var (rest, _, listener) = Listen();
		rest.ResetTokens("expired", null, 0);
		if (!reachable)
			listener.Close();

		var result = await new UserServiceClient(rest).GetCurrentUser();

		Assert.Equal(expected, result.Status);
		listener.Close();
	}

	/// <summary>
	/// All three Password rules write to Error and run in their Order; the email rule is not
	/// required, so a null Email is never checked.
	/// </summary>
	sealed class PasswordForm
	{
		[RequiredValidator(Message = "Required", OutputProperty = nameof(Error), Order = 0)]
		[MinLengthValidator(8, Message = "Short", OutputProperty = nameof(Error), Order = 1)]
		[PropertyEqualValidator(Message = "Mismatch", OutputProperty = nameof(Error), PropertyName = nameof(Confirm), Order = 2)]
		public string Password { get; set; }

		public string Confirm { get; set; }

		[RegularExpressionValidator(Pattern = RegularExpressionValidator.EMAIL_REGEX, Required = false, Message = "Email", OutputProperty = nameof(EmailError))]
		public string Email { get; set; }

		public string Error { get; set; }
		public string EmailError { get; set; }
	}

	[Theory]
	[InlineData(null, null, null, false, "Required")]
	[InlineData("abc", "abc", null, false, "Short")]
	[InlineData("Longer#1", "Other#11", null, false, "Mismatch")]
	[InlineData("Longer#1", "Longer#1", null, true, "")]
	[InlineData("Longer#1", "Longer#1", "not-an-email", false, "")]
	public void ValidationSetsTheMessagesOfFailedRules(string password, string confirm, string email, bool valid, string error)
	{
		var service = app.Services.GetRequiredService<IValidationService>();
		// As the submitting pages set it: the first failed rule of a property stops its checks.
		service.EvaluateAll = false;
		var form = new PasswordForm { Password = password, Confirm = confirm, Email = email };

		Assert.Equal(valid, service.ValidateAll(form));
		Assert.Equal(error, form.Error ?? "");
		Assert.Equal(email == null ? null : "Email", form.EmailError);
	}

	[Fact]
	public void LocalStorageRoundTripsValuesFilesAndSecrets()
	{
		var storage = app.Services.GetRequiredService<ILocalStorageService>();
		var asset = new MediaAsset { FileName = "a.jpg", Order = 4 };

		// Put stores an object under a key and Get reads it back; an unknown key is expected to
		// give null rather than throw.
		Assert.True(storage.Put("net-test-asset", asset));
		storage.PutData("net-test/secret", [9, 8], secure: true);
		storage.PutData("net-test/data.bin", [1, 2, 3]);

		Assert.Equal(4, storage.Get<MediaAsset>("net-test-asset").Order);
		Assert.Equal(new byte[] { 9, 8 }, storage.GetData("net-test/secret", secure: true));
		Assert.Equal(new byte[] { 1, 2, 3 }, storage.GetData("net-test/data.bin"));
		// A secure entry is expected to leave no file at its storage path, so the secret is kept
		// apart from plain data files.
		Assert.False(File.Exists(storage.GetPath("net-test/secret")));
		storage.Delete("net-test/data.bin");
		storage.Delete("net-test/secret", secure: true);
		Assert.False(storage.Exists("net-test/data.bin"));
		Assert.Null(storage.GetData("net-test/secret", secure: true));
		Assert.Null(storage.Get<MediaAsset>("net-test-missing"));
	}

	[Fact]
	public void EncryptedDataDecryptsOnlyWithItsKey()
	{
		// Key and IV are random on each run; decrypting with a different random key is expected to
		// throw CryptographicException rather than return other bytes.
		var key = RandomNumberGenerator.GetBytes(32);
		var iv = RandomNumberGenerator.GetBytes(16);
		var photo = Encoding.ASCII.GetBytes("photo bytes of some length");

		var encrypted = CryptoHelper.EncryptData(photo, key, iv);

		Assert.NotEqual(photo, encrypted);
		Assert.Equal(photo, CryptoHelper.DecryptData(encrypted, key, iv));
		Assert.ThrowsAny<CryptographicException>(() => CryptoHelper.DecryptData(encrypted, RandomNumberGenerator.GetBytes(32), iv));
	}

	[Fact]
	public async Task AppClientsReadAndWriteTheBackend()
	{
		await app.SignInAsync();
		var user = await app.Services.GetRequiredService<IUserServiceClient>().GetCurrentUser();
		Assert.Equal("jadams", user.Payload.Alias);

		var claims = app.Services.GetRequiredService<IReadyOnlyClient<Claim, Guid?>>();
		var all = await claims.RetrieveAll();
		// The backend store is read under its Gate lock, and both Id lists are sorted so that only
		// membership is compared.
		lock (app.Store.Gate)
			Assert.Equal(app.Store.ClaimsOf(app.Store.FindUser(AppFixture.Adjuster)!).Select(c => Guid.Parse((string)c["Id"]!)).Order(), all.Payload.Select(c => c.Id!.Value).Order());
		var claim = all.Payload[0];
		Assert.Equal(claim.ClaimNo, (await claims.Retrieve(claim.Id)).Payload.ClaimNo);
		Assert.NotEqual(ServiceResultStatus.Success, (await claims.Retrieve(Guid.NewGuid())).Status);

		var inspection = app.Services.GetRequiredService<IBulkCrudClient<ClaimInputResult, Guid?, Guid>>();
		var result = new ClaimInputResult { Id = Guid.NewGuid(), ClaimId = claim.Id.Value, ClaimFormInputId = Guid.NewGuid(), Result = "12 ft" };
		Assert.Equal(ServiceResultStatus.Success, (await inspection.BulkCreate([result])).Status);
		Assert.Contains((await inspection.BulkRetrieve(claim.Id.Value)).Payload, r => r.Id == result.Id && r.Result == "12 ft");
		Assert.Equal(ServiceResultStatus.Success, (await inspection.BulkDelete([result])).Status);
		Assert.DoesNotContain((await inspection.BulkRetrieve(claim.Id.Value)).Payload, r => r.Id == result.Id);
		// A result for a claim the adjuster does not have is expected to be refused.
		Assert.NotEqual(ServiceResultStatus.Success, (await inspection.BulkCreate([new ClaimInputResult { Id = Guid.NewGuid(), ClaimId = Guid.NewGuid() }])).Status);
	}

	[Fact]
	public async Task PhotoUploadsAndDownloadsThroughTheMediaClient()
	{
		await app.SignInAsync();
		var media = app.Services.GetRequiredService<IMediaServiceClient>();
		var claim = (await app.Services.GetRequiredService<IReadyOnlyClient<Claim, Guid?>>().RetrieveAll()).Payload[0];
		var category = (await media.GetClaimAssetCategories(claim.Id.Value)).Payload.First();
		var asset = new MediaAsset { ClaimAssetCategoryId = category.Id, FileName = $"{Guid.NewGuid():N}.jpg", ThumbnailFilename = $"{Guid.NewGuid():N}_thumb.jpg", Name = "Front" };
		byte[] photo = [1, 2, 3, 4, 5], thumb = [6, 7];

		// The photo and thumbnail are uploaded together, then each is downloaded back by its own
		// file name with the "Body" and "Thumb" arguments.
		var created = await media.CreateMediaAsset(asset, photo, thumb);

		Assert.Equal(ServiceResultStatus.Success, created.Status);
		Assert.Equal(photo, (await media.DownloadMediaAssetAsync(category.Id, asset.FileName, "Body")).Payload);
		Assert.Equal(thumb, (await media.DownloadMediaAssetAsync(category.Id, asset.ThumbnailFilename, "Thumb")).Payload);
		Assert.Contains((await media.GetMediaAssetsAsync([category.Id.ToString()])).Payload, a => a.Id == asset.Id);
		Assert.Equal(ServiceResultStatus.Success, (await media.DeleteMediaAssetAsync(asset.Id)).Status);
		// After deletion the same download is expected to return Failure.
		Assert.Equal(ServiceResultStatus.Failure, (await media.DownloadMediaAssetAsync(category.Id, asset.FileName, "Body")).Status);
	}
}
