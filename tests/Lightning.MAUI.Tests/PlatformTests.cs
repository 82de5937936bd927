/*
 * Checks the app's platform services and its static lock and claim progress rules through the
 * shared app fixture. The image and settings tests resolve their services from the fixture's
 * container. The lock and progress tests call static code and need no app state. The two helpers
 * make a solid-colour JPEG of a given size and read the size of any encoded image back, so results
 * are compared by dimensions rather than by bytes.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Framework.Enums;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Media;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// Issues 3 and 2: the platform parts (image rotation and scaling, the app's settings from the
/// package and its resources) and the lock and claim progress rules.
/// </summary>
[Collection(AppCollection.Name)]
public class PlatformTests(AppFixture app)
{
	/// <summary>
	/// Builds a width by height bitmap, fills it with one colour and encodes it as JPEG at quality
	/// 90.
	/// </summary>
	static byte[] Jpeg(int width, int height)
	{
		using var bitmap = new SKBitmap(width, height);
		bitmap.Erase(SKColors.OrangeRed);
		return SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
	}

	/// <summary>
	/// Decodes the bytes and returns (width, height); JPEG bytes differ between encodes, so only
	/// the dimensions are compared.
	/// </summary>
	static (int, int) Size(byte[] image)
	{
		using var bitmap = SKBitmap.Decode(image);
		return (bitmap.Width, bitmap.Height);
	}

	[Fact]
	public void ImagesAreRotatedAndScaled()
	{
		var images = app.Services.GetRequiredService<IImageAdjustmentService>();
		var photo = Jpeg(400, 200);

		// A 90 degree turn swaps the sides: 400x200 becomes 200x400.
		Assert.Equal((200, 400), Size(images.RotateImage(photo, 90)));
		Assert.Equal((100, 40), Size(images.RotateAndResizeImage(photo, 100, 40, 0)));
		// With a zero target width the call hands back the very same array, not a new encode.
		Assert.Same(photo, images.RotateAndResizeImage(photo, 0, 40, 0));
		// Resizing turns the camera's landscape frame upright and keeps the aspect, covering both targets.
		Assert.Equal((100, 200), Size(images.ResizeImage(photo, 100, 100)));
		// Targets larger than the image leave it as it is, the same instance, so nothing is
		// enlarged.
		Assert.Same(photo, images.ResizeImage(photo, 1000, 1000));
		// Bytes that do not decode as an image give null rather than an exception.
		Assert.Null(images.RotateImage([1, 2, 3], 90));
	}

	[Fact]
	public void SettingsComeFromThePackageAndItsResources()
	{
		var settings = app.Services.GetRequiredService<IAppSettings>();

		Assert.Equal("1.0", settings.Version);
		Assert.Equal(1, settings.BuildNumber);
		Assert.Equal(EnvironmentEnum.Dev, settings.Environment);
		Assert.Equal("lightning-maui", settings.LightningClientId);
		Assert.True(settings.EnableTneOffline);
		Assert.False(settings.UsePlayStore);
		Assert.EndsWith("com.alvonex.lightning.maui.app", settings.PlayStoreUrl);
	}

	/// <summary>
	/// The rows check 2, 3, 5 and 6 attempts: 3 meets the first set and shows the user lock
	/// message, 5 lies between the sets and 6 meets the second set.
	/// </summary>
	[Theory]
	[InlineData(2, false, false, false, TopInfoMessageType.Empty)]
	[InlineData(3, true, false, false, TopInfoMessageType.LockUserLock)]
	[InlineData(5, false, true, false, TopInfoMessageType.Empty)]
	[InlineData(6, false, false, true, TopInfoMessageType.Empty)]
	public void FailedSignInsLockInTwoSteps(int attempts, bool first, bool between, bool second, TopInfoMessageType message)
	{
		Assert.Equal(first, LockHelper.IsLoginTriesThresholdMetFirstSet(attempts));
		Assert.Equal(between, LockHelper.IsLoginTriesInBetweenThresholds(attempts));
		Assert.Equal(second, LockHelper.IsLoginTriesThresholdMetSecondSet(attempts));
		Assert.Equal(message, LockHelper.LockThresholdInfoMessage(attempts));
	}

	[Fact]
	public void CooldownAndLockDatesFollowTheirTimeLimits()
	{
		var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		// The cooldown end is ten minutes ahead, so the remainder is 599 or 600, allowing for a
		// clock tick between the two calls.
		Assert.True(LockHelper.IsCooldownState(LockHelper.GetCooldownEndDate(), out var remain));
		Assert.InRange(remain, 599, 600);
		Assert.False(LockHelper.IsCooldownState(now - 1, out _));
		// An end an hour ahead is longer than any cooldown this helper sets, so it is not treated
		// as one.
		Assert.False(LockHelper.IsCooldownState(now + 3600, out _));
		Assert.True(LockHelper.IsShouldSetSoftLock(now - LockHelper.LOCK_SOFT_LOCK_THRESHOILD_TIME));
		Assert.False(LockHelper.IsShouldSetSoftLock(now - 86400));
		Assert.True(LockHelper.IsShouldSetHardLock(now - LockHelper.LOCK_HARD_LOCK_THRESHOILD_TIME));
		Assert.False(LockHelper.IsShouldSetHardLock(now + 60));
		Assert.True(LockHelper.IsShouldEnterValidationCode(now - LockHelper.LOCK_VALIDATION_CODE_LIFETIME));
		// A zero date counts as no validation code having been sent.
		Assert.False(LockHelper.IsShouldEnterValidationCode(0));

		// The values arrive as strings; the soft lock date "soon" does not parse, yet the read
		// still succeeds with 0.
		var json = JObject.Parse("{\"AttemptsCount\":\"4\",\"CoolDownEndDate\":\"2030-01-01T00:10:00\",\"UserSoftLockedDate\":\"soon\"}");
		Assert.True(LockHelper.TryGetAttemptsCount(json, out var attempts));
		Assert.Equal(4, attempts);
		Assert.True(LockHelper.TryGetCooldownEndDate(json, out var cooldownEnd));
		// The date has no offset and is read as UTC.
		Assert.Equal(new DateTimeOffset(2030, 1, 1, 0, 10, 0, TimeSpan.Zero).ToUnixTimeSeconds(), cooldownEnd);
		Assert.True(LockHelper.TryGetSoftLockDate(json, out var softLock));
		Assert.Equal(0, softLock);
		Assert.False(LockHelper.TryGetAttemptsCount(JObject.Parse("{\"AttemptsCount\":\"x\"}"), out _));
	}

	[Theory]
	[InlineData(ClaimStatusId.New, null, ClaimProgress.New)]
	[InlineData(ClaimStatusId.AppointmentMade, null, ClaimProgress.Contacted)]
	[InlineData(ClaimStatusId.AppointmentMade, 1, ClaimProgress.Contacted)]
	[InlineData(ClaimStatusId.AppointmentMade, -1, ClaimProgress.Inspected)]
	[InlineData(ClaimStatusId.FieldReportComplete, null, ClaimProgress.Submitted)]
	[InlineData(ClaimStatusId.Rejected, null, ClaimProgress.Rejected)]
	public void ClaimProgressFollowsStatusAndInspectionDate(ClaimStatusId status, int? inspectionInDays, ClaimProgress expected)
	{
		// A negative day count puts the inspection in the past, which turns AppointmentMade into
		// Inspected; a future one stays Contacted.
		var claim = new Claim { StatusId = status.GetGuid(), InspectionDate = inspectionInDays is { } days ? DateTime.UtcNow.AddDays(days) : null };

		Assert.Equal(expected, claim.ClaimProgress());
		// A status Guid that matches no known status maps to Unknown.
		Assert.Equal(ClaimProgress.Unknown, new Claim { StatusId = Guid.NewGuid() }.ClaimProgress());
	}
}
