using DeviceStandIn;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Host;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Pages;
using Lightning.MAUI.UI.Pages.Reports;
using Lightning.MAUI.UI.Pages.Gallery;
using Lightning.MAUI.UI.Views.Gallery;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// J12 take photos, J13 background photo upload, J16 gallery and image details: from the map's
/// selected claim through the camera page, the media service and the backend stand-in.
/// </summary>
[Collection(AppCollection.Name)]
public class PhotoTests(AppFixture app)
{
	IMediaService Media => app.Services.GetRequiredService<IMediaService>();
	IRepository<MediaAsset> Assets => app.Services.GetRequiredService<IRepository<MediaAsset>>();
	ILocalStorageService Files => app.Services.GetRequiredService<ILocalStorageService>();

	/// <summary>J12: two shots on the camera page become two encrypted, located assets, New, in the selected area.</summary>
	[Fact]
	public async Task TwoShotsBecomeTwoEncryptedLocatedNewAssetsOfTheSelectedArea()
	{
		await OpenClaimAsync("CL-2025-1006");
		StandIns.Geolocation.Location = new Location(32.7791, -96.8041);
		await app.SetOnlineAsync(false);
		try
		{
			var taken = await TakePhotosAsync(2);

			Assert.Equal(2, taken.Count);
			Assert.All(taken, asset =>
			{
				Assert.Equal(MediaMetaStatus.New, asset.Status);
				Assert.Equal(Media.SelectedCategory.Id, asset.ClaimAssetCategoryId);
				Assert.Equal((32.7791, -96.8041), (asset.Latitude, asset.Longitude));
				var stored = Files.GetData(asset.FileName);
				var image = Media.GetDecryptedFileData(asset.FileName);
				Assert.NotEqual(stored, image);
				using var bitmap = SkiaSharp.SKBitmap.Decode(image);
				Assert.Equal(MediaService.ResizedHeight, Math.Min(bitmap.Width, bitmap.Height));
				Assert.NotNull(Media.GetDecryptedFileData(asset.ThumbnailFilename));
			});
			Assert.NotEqual(taken[0].Name, taken[1].Name);
			// The uncaptioned shots would stop the claim's field report tests; a local delete takes
			// their rows and files too.
			await Media.DeleteMediaAssets(taken, localOnly: true);
			Assert.All(taken, asset => Assert.Null(Assets.FirstOrDefaultAsync(a => a.Id == asset.Id).Result));
			Assert.All(taken, asset => Assert.False(Files.Exists(asset.FileName)));
		}
		finally
		{
			await app.SetOnlineAsync(true);
		}
	}

	/// <summary>J12: the camera does not open for a claim whose field report is complete.</summary>
	[Fact]
	public async Task CameraDoesNotOpenForAClaimWithACompleteFieldReport()
	{
		var map = await OpenClaimAsync("CL-2025-1004");

		await AppFixture.OnMain(() => map.TakePictureCommand.ExecuteAsync(null));

		Assert.Contains("MapPage", AppFixture.Location);
		Assert.DoesNotContain("PhotoCapturePage", AppFixture.Location);
	}

	/// <summary>J12 rule: a photo for a claim the media service was not initialised for is refused and not stored.</summary>
	[Fact]
	public async Task PhotoForAClaimTheMediaServiceWasNotPreparedForIsRefused()
	{
		await OpenClaimAsync("CL-2025-1002");
		var claims = app.Services.GetRequiredService<IClaimsService>();
		var before = (await Assets.GetAllAsync()).Count;
		var other = (await app.Services.GetRequiredService<IRepository<Core.Services.Models.Claims.Claim>>().GetAllAsync()).First(c => c.ClaimNo == "CL-2025-1001");
		claims.SelectedClaim = other;

		var result = await Media.AddPhoto(Jpeg(), 1, 2, true);

		Assert.Equal(ServiceResultStatus.Failure, result.Status);
		Assert.Equal(before, (await Assets.GetAllAsync()).Count);
	}

	/// <summary>
	/// J13: back online, photos taken offline go up with their file and thumbnail, a photo deleted
	/// offline is deleted on the server, and an area added offline is created there.
	/// </summary>
	[Fact]
	public async Task BackOnlineNewPhotosUploadDeletedOnesGoAndNewAreasAreCreated()
	{
		await OpenClaimAsync("CL-2025-1002");
		var gone = (await TakePhotosAsync(1))[0];
		await WaitForServerAsync(gone, true);
		await AppFixture.WaitFor(() => Assets.FirstOrDefaultAsync(a => a.Id == gone.Id).Result?.Status == MediaMetaStatus.None, "the upload to be recorded");
		await app.SetOnlineAsync(false);
		try
		{
			var kept = (await TakePhotosAsync(1))[0];
			await Media.DeleteMediaAsset(Media.GetMediaAssetById(gone.Id));
			Assert.Equal(MediaMetaStatus.Deleted, (await Assets.FirstOrDefaultAsync(a => a.Id == gone.Id)).Status);
			var area = await Media.AddClaimsAssetCategory(new Guid("ac000000-0000-0000-0000-000000000001"), "Kitchen");

			await app.SetOnlineAsync(true);

			var server = await WaitForServerAsync(kept, true);
			Assert.Equal(Media.SelectedCategory.Id.ToString(), (string)server["ClaimAssetCategoryId"]!, ignoreCase: true);
			Assert.True(app.Store.Files.ContainsKey($"{kept.ClaimAssetCategoryId}/{kept.ThumbnailFilename}"));
			await WaitForServerAsync(gone, false);
			await AppFixture.WaitFor(() => { lock (app.Store.Gate) return app.Store["ClaimAssetCategories"].Any(c => Guid.TryParse((string?)c["Id"], out var g) && g == area.Id); }, "the new area on the server");
			await AppFixture.WaitFor(() => Assets.FirstOrDefaultAsync(a => a.Id == kept.Id).Result?.Status == MediaMetaStatus.None, "the asset to be in sync");
		}
		finally
		{
			await app.SetOnlineAsync(true);
		}
	}

	/// <summary>J16: the gallery shows the area's thumbnails from the decrypted files; filter, reorder and delete.</summary>
	[Fact]
	public async Task GalleryShowsThumbnailsFiltersReordersAndDeletes()
	{
		await OpenClaimAsync("CL-2025-1001");
		var taken = await TakePhotosAsync(3);
		var gallery = await OpenGalleryAsync();
		await AppFixture.WaitFor(() => taken.All(t => gallery.MediaAssetList.Any(m => m.MediaAsset?.Id == t.Id)), "the photos in the gallery");
		Assert.All(gallery.MediaAssetList.Where(m => m.MediaAsset != null && taken.Any(t => t.Id == m.MediaAsset.Id)), m => Assert.Equal(Media.GetDecryptedFileData(m.MediaAsset.ThumbnailFilename), m.MediaAssetThumbnailData));

		// filter: the cover filter shows only cover photos (none of these)
		var area = gallery.SelectedFilter;
		await AppFixture.OnMain(() => { gallery.SelectedFilter = gallery.GalleryFilters!.First(f => f.FilterType == Core.Enums.ClaimGalleryFilterType.Cover); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => gallery.MediaAssetList.All(m => m.MediaAsset.PhotoType.HasFlag(PhotoType.Cover) && taken.All(t => t.Id != m.MediaAsset.Id)), "the cover filter");
		await AppFixture.OnMain(() => { gallery.SelectedFilter = area; return Task.CompletedTask; });
		await AppFixture.WaitFor(() => gallery.MediaAssetList.Count >= 3, "the area filter");

		// reorder: the last photo's ellipsis, then Move to top
		var last = gallery.MediaAssetList.Last();
		HostPlatform.Answers.Enqueue(AppResources.ClaimGalleryMoveToTop);
		await AppFixture.OnMain(async () =>
		{
			await gallery.ReorderActionCommand.ExecuteAsync(null);
			var row = (ClaimGalleryReorderingViewCell)((DataTemplate)HostPlatform.CurrentPage(Shell.Current).Resources["ReorderingMediaAssetCell"]).CreateContent();
			row.BindingContext = last;
			var ellipsis = row.Children.OfType<Image>().SelectMany(i => i.GestureRecognizers).OfType<TapGestureRecognizer>().Single();
			ellipsis.Command.Execute(ellipsis.CommandParameter);
		});
		await AppFixture.WaitFor(() => gallery.MediaAssetList[0] == last, "the photo at the top");
		await AppFixture.OnMain(() => gallery.ReorderActionCommand.ExecuteAsync(null));
		Assert.Equal(0, last.MediaAsset.Order);
		Assert.Equal(last.MediaAsset.Id, gallery.MediaAssetList[0].MediaAsset.Id);
		await AppFixture.WaitFor(() => ServerAsset(last.MediaAsset.Id) is { } a && (int)a["Order"]! == 0, "the new order on the server");

		// delete, confirmed
		HostPlatform.Answers.Enqueue(true);
		await AppFixture.OnMain(() => gallery.DeleteCommand.ExecuteAsync(last));
		await AppFixture.WaitFor(() => gallery.MediaAssetList.All(m => m.MediaAsset?.Id != last.MediaAsset.Id), "the photo to leave the gallery");
		await WaitForServerAsync(last.MediaAsset, false);
		Assert.Null(await Assets.FirstOrDefaultAsync(a => a.Id == last.MediaAsset.Id));
	}

	/// <summary>J16: image details saves name and caption, cover, exclusion and a move to another area, and downloads the full image.</summary>
	[Fact]
	public async Task ImageDetailsSavesItsEditsAndDownloadsTheFullImage()
	{
		await OpenClaimAsync("CL-2025-1002");
		var photo = (await TakePhotosAsync(1))[0];
		await WaitForServerAsync(photo, true);
		var garage = Media.ClaimAssetCategoriesForCurrentClaim.FirstOrDefault(c => c.Name == "Garage")
			?? await Media.AddClaimsAssetCategory(new Guid("ac000000-0000-0000-0000-000000000002"), "Garage");
		// as on a device that has not got the full image yet
		Files.Delete(photo.FileName);

		var details = await OpenDetailsAsync(photo.Id);
		await AppFixture.WaitFor(() => Files.Exists(photo.FileName) && details.FileName == photo.FileName, "the full image download");
		Assert.Equal(app.Store.Files[$"{photo.ClaimAssetCategoryId}/{photo.FileName}"], Media.GetDecryptedFileData(photo.FileName));

		await AppFixture.OnMain(async () =>
		{
			details.MediaAssetViewModel.MediaAsset.Name = "Front elevation";
			details.MediaAssetViewModel.MediaAsset.Description = "Hail marks on the siding";
			await details.DoneCommand.ExecuteAsync(null);
			details.IsCover = true;
		});
		await AppFixture.WaitFor(() => ServerAsset(photo.Id) is { } a && (string?)a["Description"] == "Hail marks on the siding" && (string?)a["Name"] == "Front elevation", "the caption on the server");
		await AppFixture.WaitFor(() => Media.CoverMediaAsset?.Id == photo.Id && details.IsCover, "the cover");

		HostPlatform.Answers.Enqueue(true); // a cover photo stops being the cover when excluded
		await AppFixture.OnMain(() => { details.IsExcluded = true; return Task.CompletedTask; });
		// PhotoType travels as ReportFlags
		await AppFixture.WaitFor(() => ServerAsset(photo.Id) is { } a && (PhotoType)(int)a["ReportFlags"]! == PhotoType.Excluded, "the exclusion on the server");
		Assert.Null(Media.CoverMediaAsset);

		HostPlatform.Answers.Enqueue(true); // an excluded photo is moved only when confirmed
		await AppFixture.OnMain(() => { details.SelectedClaimAssetCategory = details.ClaimAssetCategories.First(c => c.ClaimAssetCategory.Id == garage.Id); return Task.CompletedTask; });
		await AppFixture.WaitFor(() => ServerAsset(photo.Id) is { } a && Guid.Parse((string)a["ClaimAssetCategoryId"]!) == garage.Id, "the move on the server");
	}

	/// <summary>J16 rule: a name that fails its check is refused with an alert and the stored name stays.</summary>
	[Theory]
	[InlineData("")]
	[InlineData("roof/left")]
	public async Task ImageDetailsRefusesAnInvalidName(string name)
	{
		await OpenClaimAsync("CL-2025-1001");
		var photo = (await TakePhotosAsync(1))[0];
		var details = await OpenDetailsAsync(photo.Id);
		await AppFixture.WaitFor(() => details.MediaAssetViewModel != null, "the image details");

		await AppFixture.OnMain(async () =>
		{
			details.MediaAssetViewModel.MediaAsset.Name = name;
			await details.DoneCommand.ExecuteAsync(null);
		});

		Assert.Equal(photo.Name, (await Assets.FirstOrDefaultAsync(a => a.Id == photo.Id)).Name);
		Assert.Equal(photo.Name, details.MediaAssetViewModel.MediaAsset.Name);
	}

	#region Helpers

	/// <summary>Signs in and selects the claim in the map's list, as the user does.</summary>
	async Task<MapViewModel> OpenClaimAsync(string claimNo)
	{
		await app.SignInAsync();
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		// The sign-in's sync ends by hiding the map's loading indicator, which the claim panel shares.
		await AppFixture.WaitFor(() => map.AllClaims.Any(c => c.ClaimNo == claimNo) && !app.Services.GetRequiredService<ISynchronizationService>().IsDeviceSyncInProgress, "the claim " + claimNo);
		var claims = app.Services.GetRequiredService<IClaimsService>();
		await AppFixture.OnMain(() => { map.SelectedListItem = map.AllClaims.First(c => c.ClaimNo == claimNo); return Task.CompletedTask; });
		// The panel is busy until the claim's photo areas and photos are loaded; the user waits for it.
		await AppFixture.WaitFor(() => !HostPlatform.CurrentPage(Shell.Current).IsBusy && claims.SelectedClaim?.ClaimNo == claimNo && Media.SelectedCategory?.ClaimId == claims.SelectedClaim.Id, "the claim's photo area");
		return map;
	}

	/// <summary>Opens the camera from the claim panel and presses the shutter <paramref name="count"/> times; returns the new assets.</summary>
	async Task<List<MediaAsset>> TakePhotosAsync(int count)
	{
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		var before = Media.MediaAssets.Select(a => a.Id).ToHashSet();
		await AppFixture.OnMain(() => map.TakePictureCommand.ExecuteAsync(null));
		var camera = await AppFixture.ViewModelOf<PhotoCapturePage, PhotoCapturePageViewModel>();
		var shutter = await AppFixture.OnMain(() => Task.FromResult(((PhotoCapturePage)HostPlatform.CurrentPage(Shell.Current)).GetVisualTreeDescendants().OfType<ImageButton>().First()));
		for (var i = 1; i <= count; i++)
		{
			await AppFixture.WaitFor(() => shutter.IsVisible, "the shutter");
			await AppFixture.OnMain(() => { ((IButtonController)shutter).SendClicked(); return Task.CompletedTask; });
			await AppFixture.WaitFor(() => Media.MediaAssets.Count(a => !before.Contains(a.Id)) == i && !camera.IsPictureTaking, $"photo {i}");
		}
		await AppFixture.OnMain(() => Shell.Current.GoToAsync(".."));
		await AppFixture.WaitFor(() => AppFixture.Location.Contains("MapPage") && !AppFixture.Location.Contains("PhotoCapture"), "the map again");
		return Media.MediaAssets.Where(a => !before.Contains(a.Id)).ToList();
	}

	/// <summary>From the claim panel to the field report, then its photo gallery row.</summary>
	async Task<ClaimGalleryPageViewModel> OpenGalleryAsync()
	{
		var map = await AppFixture.ViewModelOf<MapPage, MapViewModel>();
		await AppFixture.OnMain(() => map.OpenFieldReportPageCommand.ExecuteAsync(null));
		var report = await AppFixture.ViewModelOf<FieldReportPage, FieldReportPageViewModel>();
		await AppFixture.WaitFor(() => report.Items.OfType<FieldReportMenuItemViewModel>().Any(), "the field report's gallery row");
		await AppFixture.OnMain(() => { report.Items.OfType<FieldReportMenuItemViewModel>().First().Command.Execute(null); return Task.CompletedTask; });
		var gallery = await AppFixture.ViewModelOf<ClaimGalleryPage, ClaimGalleryPageViewModel>();
		await AppFixture.WaitFor(() => gallery.SelectedFilter != null, "the gallery's area filter");
		return gallery;
	}

	async Task<ImageDetailsPageViewModel> OpenDetailsAsync(Guid id)
	{
		var gallery = await OpenGalleryAsync();
		await AppFixture.WaitFor(() => gallery.MediaAssetList.Any(m => m.MediaAsset?.Id == id), "the photo in the gallery");
		await AppFixture.OnMain(() => { gallery.OpenImageDetailsCommand.Execute(gallery.MediaAssetList.First(m => m.MediaAsset?.Id == id)); return Task.CompletedTask; });
		var details = await AppFixture.ViewModelOf<ImageDetailsPage, ImageDetailsPageViewModel>();
		await AppFixture.WaitFor(() => details.MediaAssetViewModel?.MediaAsset.Id == id, "the image details");
		return details;
	}

	Newtonsoft.Json.Linq.JObject? ServerAsset(Guid id)
	{
		lock (app.Store.Gate)
			return app.Store["MediaAssets"].FirstOrDefault(a => Guid.TryParse((string?)a["Id"], out var g) && g == id);
	}

	/// <summary>Waits until the server holds the asset with its file (or no longer holds it).</summary>
	async Task<Newtonsoft.Json.Linq.JObject> WaitForServerAsync(MediaAsset asset, bool present)
	{
		await AppFixture.WaitFor(() => (ServerAsset(asset.Id) != null && app.Store.Files.ContainsKey($"{asset.ClaimAssetCategoryId}/{asset.FileName}")) == present,
			present ? "the upload of " + asset.Name : "the deletion of " + asset.Name, 40);
		return ServerAsset(asset.Id)!;
	}

	static byte[] Jpeg()
	{
		using var bitmap = new SkiaSharp.SKBitmap(40, 30);
		return bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80).ToArray();
	}

	#endregion
}
