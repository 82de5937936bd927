/*
 * Builds a fixed set of menu items in the constructor, each pairing an icon name with a handler,
 * and exposes them through get-only properties. Every item's delegate starts its handler with
 * Task.Run and discards the task, so a tap returns at once and the work runs on the thread pool.
 * The contact, navigation and camera handlers read the selected claim from the claims service at
 * run time and return quietly when there is none. Within this class, only the TNE capture item
 * changes its enabled state after construction, following connectivity when offline TNE is not
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using ImageSource = Microsoft.Maui.Controls.ImageSource;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using IPhoneDialer = Lightning.MAUI.Core.Model.IPhoneDialer;
using CommunityToolkit.Mvvm.Input;

namespace Lightning.MAUI.Core.Infrastructure;

public class MenuItemFactory : IMenuItemFactory
{
	private const string CAPTURE_TNE_ICON_NAME = "submit_tracking";
	private const string GALLERY_ICON_NAME = "gallery_link_header";
	private const string MAP_ICON_NAME = "map";
	private const string EMAIL_ICON_NAME = "email";
	private const string CALL_ICON_NAME = "call";
	private const string NAVIGATE_ICON_NAME = "navigate";
	private const string CAMERA_ICON_NAME = "photos_white";
	private const string TOOL_BOX_ICON_NAME = "tool_box";
	private const string ACTIVITY_LOG_ICON_NAME = "activity_log";

	private readonly IAppInsightsService _appInsightsService;
	private readonly IAppService _appService;
	private readonly IClaimsService _claimsService;
	private readonly IEmailSender _emailSender;
	private readonly IInspectionService _inspectionService;
	private readonly ILocalStorageService _localStorageService;
	private readonly IMapNavigator _mapNavigator;
	private readonly IMediaService _mediaService;
	private readonly INavigationService _navigationService;
	private readonly IPhoneDialer _phoneDialer;
	private readonly IPhotoCaptureService _photoCaptureService;

	private readonly ILegacyThreadDispatcher _legacyThreadDispatcher;
	
	/// <summary>
	/// Nullable because it is resolved from the service provider instead of being injected;
	/// GetService returns null when no IDialogService is registered.
	/// </summary>
	private readonly IDialogService? _dialogService;

	protected IServiceProvider ServiceProvider { get; set; }

	public MenuItemFactory(IMapNavigator mapNavigator, IClaimsService claimsService,
		IAppInsightsService appInsightsService,
        INavigationService navigationService, IAppService appService, IInspectionService inspectionService,
        IEmailSender emailSender, IPhoneDialer phoneDialer, IMediaService mediaService,
        IPhotoCaptureService photoCaptureService, ILegacyThreadDispatcher legacyThreadDispatcher, IAppSettings applicationSettings, ILocalStorageService localStorageService, IServiceProvider serviceProvider)
	{
		ServiceProvider = serviceProvider;
		_mapNavigator = mapNavigator;
		_claimsService = claimsService;
		_appInsightsService = appInsightsService;
		_navigationService = navigationService;
		_appService = appService;
		_inspectionService = inspectionService;
		_emailSender = emailSender;
		_phoneDialer = phoneDialer;
		_photoCaptureService = photoCaptureService;
		_legacyThreadDispatcher = legacyThreadDispatcher;
		_mediaService = mediaService;
		_localStorageService = localStorageService;
		
		// This is the only dependency looked up through the provider. Every other one arrives as a
		// constructor parameter.
		_dialogService = ServiceProvider.GetService<IDialogService>();

		// The Task.Run result is discarded, so the menu never waits for navigation, and an
		// exception thrown by a handler is not seen at the tap.
		CaptureTneMenuItem = new MenuItem(CAPTURE_TNE_ICON_NAME, () =>
		{
			Task.Run(CaptureTne);
		})
		{
			// The item is enabled at start when offline TNE is allowed or the app is connected
			// now. For example, EnableTneOffline false and Connected false start it disabled until
			// a connectivity change reports Connected true.
			IsEnabled = applicationSettings.EnableTneOffline || _appService.Connected
		};

		GalleryMenuItem =
			new MenuItem(GALLERY_ICON_NAME,
				() => { Task.Run(OnGalleryMenuItemExecuted); })
			{
				// Only the gallery item gets a Text here; the other items carry just an icon name.
				Text = AppResources.PhotoSheet,
				IsEnabled = true
			};

		FieldReportMenuItem = new MenuItem(MAP_ICON_NAME, () => { Task.Run(OnFieldReportMenuItemExecuted); })
		{
			IsEnabled = true
		};
		EmailInsuredMenuItem =
			new MenuItem(EMAIL_ICON_NAME, () => { Task.Run(OnEmailInsuredMenuItemExecuted); })
			{ IsEnabled = true };
		EmailInsurerMenuItem =
			new MenuItem(EMAIL_ICON_NAME, () => { Task.Run(OnEmailInsurerMenuItemExecuted); })
			{ IsEnabled = true };
		CallInsuredMenuItem =
			new MenuItem(CALL_ICON_NAME, () => { Task.Run(OnCallInsuredMenuItemExecuted); })
			{ IsEnabled = true };
		CallInsurerMenuItem =
			new MenuItem(CALL_ICON_NAME, () => { Task.Run(OnCallInsurerMenuItemExecuted); })
			{ IsEnabled = true };
		NavigateMenuItem =
			new MenuItem(NAVIGATE_ICON_NAME, () => { Task.Run(OnNavigateMenuItemExecuted); })
			{ IsEnabled = true };
		CapturePhotoMenuItem =
			new MenuItem(CAMERA_ICON_NAME, () => { Task.Run(OnCapturePhotoMenuItemExecuted); })
			{ IsEnabled = true };
		ToolBoxMenuItem =
			new MenuItem(TOOL_BOX_ICON_NAME, () => { Task.Run(OnToolBoxMenuItemExecuted); })
			{ IsEnabled = true };
		ActivityLogMenuItem =
			new MenuItem(ACTIVITY_LOG_ICON_NAME, () => { Task.Run(OnActivityLogMenuItemExecuted); })
			{ IsEnabled = true };
		ContentsInventoryLogMenuItem =
			new MenuItem(ACTIVITY_LOG_ICON_NAME, () => { Task.Run(OnContentsInventoryLogMenuItemExecutedAsync); })
			{ IsEnabled = true };
		
		// With offline TNE allowed, no handler is attached, so the capture item keeps its initial
		// enabled state.
		if (!applicationSettings.EnableTneOffline)
		{
			_appService.ConnectivityChanged += AppServiceOnConnectivityChanged;
		}
	}

	public MenuItem CaptureTneMenuItem { get; }
	public MenuItem GalleryMenuItem { get; }
	public MenuItem FieldReportMenuItem { get; }
	public MenuItem EmailInsuredMenuItem { get; }
	public MenuItem EmailInsurerMenuItem { get; }
	public MenuItem CallInsuredMenuItem { get; }
	public MenuItem CallInsurerMenuItem { get; }
	public MenuItem NavigateMenuItem { get; }
	public MenuItem CapturePhotoMenuItem { get; }

	public MenuItem ToolBoxMenuItem { get; }
	public MenuItem ActivityLogMenuItem { get; }
	public MenuItem ContentsInventoryLogMenuItem { get; }

	private void AppServiceOnConnectivityChanged(object sender, EventArgs e)
	{
		// The new state is read from Connected when the main-thread action runs, not from the
		// event arguments. The returned task is not awaited.
		MainThread.InvokeOnMainThreadAsync(() => { CaptureTneMenuItem.IsEnabled = _appService.Connected; });
	}

	private async Task CaptureTne()
	{
		// ActivityCode.Unset is passed under the ActivityCode key as the capture page's only
		// parameter.
		await _navigationService.GoToAsync("CaptureTimeNotesExpensePage", true, new Dictionary<string, object>
		{
			{"ActivityCode", ActivityCode.Unset}
		});
	}

	private async Task OnGalleryMenuItemExecuted()
	{
		// The analytics event is recorded before navigation starts, so it is logged even if
		// navigation fails.
		_appInsightsService.TrackEvent(
			"PHOTOS",
			"PHOTO_GALLERY_OPEN_CLAIM",
			"When the user navigates into the photo folder for a specific claim");
		// The category id is read from the inspection service at tap time and passed under the
		// Guid key.
		await _navigationService.GoToAsync("ClaimGalleryPage", true,
			new Dictionary<string, object> { { "Guid", _inspectionService.CurrentClaimAssetCategoryId } });
	}

	private async Task OnFieldReportMenuItemExecuted()
	{
		// This uses GoBackAsync with the route, unlike the other page items, which use GoToAsync.
		await _navigationService.GoBackAsync("FieldReportPage");
	}

	private async Task OnEmailInsurerMenuItemExecuted()
	{
		var claim = _claimsService.SelectedClaim;

		if (claim == null)
			return;


		// Passes the insurer address, the text to use when no insurer email is found, and an
		// analytics tuple of category, event name and description.
		await _emailSender.SendEmailAsync(claim.InsurerEmail, AppResources.DialogInsurerEmailNotFoundBody, (
			"CONTACT",
			"MAP_CLAIM_DETAILS_EMAIL",
			"When a user launches email from the Claim Details view"));
	}

	private async Task OnEmailInsuredMenuItemExecuted()
	{
		var claim = _claimsService.SelectedClaim;

		if (claim == null)
			return;

		// Both the insured address and its error text come from the ByLOB helpers on the claim
		// rather than from a single field.
		await _emailSender.SendEmailAsync(claim.InsuredEmailByLOB(), claim.InsuredEmailErrorByLOB(), (
			"CONTACT",
			"MAP_CLAIM_DETAILS_EMAIL",
			"When a user launches email from the Claim Details view"));
	}

	/// <summary>
	/// Synchronous, so Task.Run takes the Action overload; the same holds for the insured call
	/// below.
	/// </summary>
	private void OnCallInsurerMenuItemExecuted()
	{
		var claim = _claimsService.SelectedClaim;
		if (claim == null)
			return;

		var insurerPhone = claim.InsurerPhone;
		// The insurer number is read straight from the claim, with no ByLOB lookup, unlike the
		// insured call.
		_phoneDialer.Call(insurerPhone, claim.InsuredPhoneErrorByLOB(), (
			"CONTACT",
			"MAP_CLAIM_DETAILS_PHONE",
			"When a user launches the phone from the Claim Details view"));
	}

	private void OnCallInsuredMenuItemExecuted()
	{
		var claim = _claimsService.SelectedClaim;
		if (claim == null)
			return;

		// The insured number comes from the ByLOB helper, while the error text comes from the
		// matching ByLOB error helper.
		var insuredPhone = claim.InsuredPhoneByLOB();
		_phoneDialer.Call(insuredPhone, claim.InsuredPhoneErrorByLOB(), (
			"CONTACT",
			"MAP_CLAIM_DETAILS_PHONE",
			"When a user launches the phone from the Claim Details view"));
	}

	private async Task OnNavigateMenuItemExecuted()
	{
		// The selected claim is read twice, once for the null check and once for the call, so the
		// navigator gets whatever is selected at the second read.
		if (_claimsService.SelectedClaim is null)
			return;

		await _mapNavigator.NavigateToClaimAsync(_claimsService.SelectedClaim);
	}

	private async Task OnToolBoxMenuItemExecuted()
	{
		await _navigationService.GoToAsync("ToolboxPage");
	}

	private async Task OnActivityLogMenuItemExecuted()
	{
		await _navigationService.GoToAsync("ActivityLogPage");
	}
	private async Task OnContentsInventoryLogMenuItemExecutedAsync()
	{
		await _navigationService.GoToAsync("ContentInventoryLogPage");
	}
	
	private async Task OnCapturePhotoMenuItemExecuted()
	{
		var claim = _claimsService.SelectedClaim;
		// A claim without an Id is skipped because the media service is later initialised with
		// Id.Value.
		if (claim == null || claim.Id is null)
			return;
		
		// Storage is checked first, so when a photo of NEW_PHOTO_SIZE would not fit, only the
		// alert shows and no analytics event or camera launch happens.
		if (!_localStorageService.HasSpaceForNewPhoto(AppConstants.NEW_PHOTO_SIZE))
        {
        	await _dialogService.AlertAsync(AppResources.NotEnoughStorageSpace, AppResources.Error, AppResources.Ok);
        	return;
        }
		
		_appInsightsService.TrackEvent(
			"PHOTOS",
			"MAP_CLAIM_DETAILS_CAMERA",
			"When a user launches the camera from Claim Details");

		// The camera check, media initialisation and navigation run on the main thread. This
		// method returns before they finish, and when no camera is available the tap has no
		// further effect.
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			if (_photoCaptureService.IsCameraAvailable())
			{
				// Initialisation is awaited before navigating, so the capture page opens after the
				// media service is set to this claim's Id.
				await _mediaService.Initialize(claim.Id.Value);
				await _navigationService.GoToAsync("PhotoCapturePage");
			}
		});
	}
}
