/*
 * Synchronous counterpart to the email sender, for phone calls. It checks the number, shows an
 * alert and returns false when the number is missing or invalid, then asks the platform dialer to
 * open the stripped number on the main thread. Optional analytics are tracked after the dialer is
 * scheduled. An unsupported feature returns false with an alert; other errors are logged and
 * rethrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using System;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Resources;
using IPhoneDialer = Lightning.MAUI.Core.Model.IPhoneDialer;

namespace Lightning.MAUI.Core.Plugins.PhoneDialer
{
	/// <summary>
	/// Phone dialer.
	/// </summary>
	public class ClaimPhoneDialer : IPhoneDialer
	{
		private readonly ILogger<ClaimPhoneDialer> _logger;
		private readonly IAppInsightsService _appInsightsService;
		private readonly IDialogService _dialogService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClaimPhoneDialer"/> class.
		/// </summary>
		/// <param name="dialogService">Dialog service.</param>
		/// <param name="appInsightsService">App insights service.</param>
		/// <param name="logProvider">Log provider.</param>
		public ClaimPhoneDialer( IDialogService dialogService, IAppInsightsService appInsightsService, ILogger<ClaimPhoneDialer> logProvider )
		{
			_dialogService = dialogService;
			_appInsightsService = appInsightsService;
			_logger = logProvider;
		}

		///<inheritdoc/>
		public bool Call(string number, string dialogBodyIfNullOrEmpty, (string appInsightsEvent, string key, string value)? successAnalytics = default)
		{
			if (string.IsNullOrEmpty(number))
			{
				// The alert task is not awaited, so false returns at once while the alert is still
				// showing.
				_dialogService.AlertAsync(dialogBodyIfNullOrEmpty, string.Empty, AppResources.Ok);
				return false;
			}

			if (!PhoneNumberHelper.IsPhoneNumberValid(number))
			{
				// Invalid numbers are reported through the first window's page, with the same
				// resource text as title and message.
				Application.Current.Windows[0].Page.DisplayAlert(AppResources.DialogPhoneNumberIsntValidBody, AppResources.DialogPhoneNumberIsntValidBody, AppResources.Ok);
				return false;
			}

			try
			{
				// Formatting is stripped before dialing. The returned task is not awaited, so the
				// code goes on as soon as the open has been queued.
				MainThread.InvokeOnMainThreadAsync(() => Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Open(PhoneNumberHelper.StripPhoneNumberFormatting(number)));

				if (successAnalytics.HasValue)
				{
					_appInsightsService.TrackEvent(successAnalytics.Value.appInsightsEvent, successAnalytics.Value.key, successAnalytics.Value.value);
				}
				// True means the dialer was queued and any analytics tracked.
				return true;
			}
			catch (FeatureNotSupportedException)
			{
				_dialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
				return false;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Unable to open phone dialer");
				throw;
			}
		}
	}
}
