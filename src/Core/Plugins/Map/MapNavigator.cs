/*
 * Opens the platform maps app in driving mode at the claim's coordinates, with the pin labelled by
 * the claim's address; any failure is logged and rethrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services.Models.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace Lightning.MAUI.Core.Plugins.Map
{
	/// <inheritdoc/>
	public class MapNavigator : IMapNavigator
	{
		private readonly ILogger<MapNavigator> _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="MapNavigator"/> class.
		/// </summary>
		/// <param name="logProvider">Log provider.</param>
		public MapNavigator(ILogger<MapNavigator> logProvider)
		{
			_logger = logProvider;
		}

		///<inheritdoc/>
		public async Task NavigateToClaimAsync(Claim claim)
		{
			try
			{
				// Runs on the main thread and is awaited. A null address from ClaimAddress(false)
				// becomes an empty name.
				await MainThread.InvokeOnMainThreadAsync(async () => await Microsoft.Maui.ApplicationModel.Map.OpenAsync(claim.Latitude, claim.Longitude, new MapLaunchOptions
				{
					NavigationMode = NavigationMode.Driving,

					Name = claim.ClaimAddress(false) ?? "",
				}));
			}
			catch (Exception ex)
			{
				// Unlike the email and dialer helpers, an unsupported feature is not turned into
				// an alert; every exception reaches the caller.
				_logger.LogError(ex, "Unable to open map navigator");
				throw;
			}
		}
	}
}
