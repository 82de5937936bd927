/*
 * Opens the platform email composer addressed to one recipient. A missing or invalid address shows
 * an alert and returns false. True means the compose call finished without throwing, and only then
 * is the optional analytics event tracked. An unsupported platform is logged, alerted and returns
 * false; any other failure is logged and rethrown.
 */
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Lightning.MAUI.Core.Plugins.Email
{
	/// <summary>
	/// Email sender.
	/// </summary>
	public sealed class EmailSender : IEmailSender
	{
		private readonly IAppInsightsService _appInsightsService;
		private readonly IDialogService _dialogService;
		private readonly ILogger<EmailSender> _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailSender"/> class.
		/// </summary>
		/// <param name="dialogService">Dialog service.</param>
		/// <param name="appInsightsService">App insights service.</param>
		/// <param name="logProvider">Log provider.</param>
		public EmailSender( IDialogService dialogService, IAppInsightsService appInsightsService, ILogger<EmailSender> logProvider )
		{
			_dialogService = dialogService;
			_appInsightsService = appInsightsService;
			_logger = logProvider;
		}

		///<inheritdoc/>
		public async Task<bool> SendEmailAsync(string recipient, string dialogBodyIfNullOrEmpty, (string appInsightsEvent, string key, string value)? successAnalytics = default)
		{
			// An empty recipient shows the caller-supplied message, so each screen can word its
			// own prompt.
			if (string.IsNullOrEmpty(recipient))
			{
				await _dialogService.AlertAsync(dialogBodyIfNullOrEmpty, string.Empty, AppResources.Ok);
				return false;
			}

			// A present but malformed address gets the generic invalid-email alert instead.
			if (!EmailHelper.IsEmailValid(recipient))
			{
				await _dialogService.AlertAsync(AppResources.DialogEmailIsntValidBody, string.Empty, AppResources.Ok);
				return false;
			}

			try
			{
				// Composing runs on the main thread and is awaited, so the checks below run only
				// after the platform call completes.
				await MainThread.InvokeOnMainThreadAsync(async () => await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(new EmailMessage() { To = new List<string>(1) { recipient } }));
				if (successAnalytics.HasValue)
				{
					// The tuple's three parts pass straight through as event name, property key
					// and value.
					_appInsightsService.TrackEvent(successAnalytics.Value.appInsightsEvent, successAnalytics.Value.key, successAnalytics.Value.value);
				}
			}
			catch (FeatureNotSupportedException fbsEx)
			{
				_logger.LogWarning(fbsEx, "Email feature not supported");
				await _dialogService.AlertAsync(AppResources.DialogFeatureIsNotSupportedBody, string.Empty, AppResources.Ok);
				return false;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Unable to send email");
				// Rethrows after logging, so callers see failures other than an unsupported
				// feature.
				throw;
			}

			return true;
		}
	}
}
