/*
 * Asks the server to generate documentation for the currently selected claim, either in full or
 * for a given set of reports. Each request first synchronizes that claim's inspection data when
 * the app is online. It then checks connectivity again and sends the request only if the app is
 * still connected. Otherwise it returns a result with Offline status and sends nothing.
 */
using Lightning.MAUI.Core.Services.Contracts;
using Microsoft.Extensions.Logging;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Synchronizers;

namespace Lightning.MAUI.Core.Services
{
    public class DocumentationService : IDocumentationService
    {
        #region Private Fields

        private readonly IAppService _AppService;
        private readonly IClaimsService _ClaimsService;
        private readonly IDocumentationServiceClient _DocumentationServiceClient;
        private readonly ILogger<DocumentationService> _Log;
        private readonly ISynchronizationService _SynchronizationService;

        #endregion Private Fields

        #region Public Constructors

        public DocumentationService(IDocumentationServiceClient documentationServiceClient,
            IClaimsService claimsService,
            ISynchronizationService synchronizationService,
            IAppService appService,
            ILogger<DocumentationService> logProvider)
        {
            _Log = logProvider;
            _Log.LogDebug("DocumentationService - Creating DocumentationService");
            _DocumentationServiceClient = documentationServiceClient;
            _ClaimsService = claimsService;
            _SynchronizationService = synchronizationService;
            _AppService = appService;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Connectivity is read twice, so a connection lost during synchronization makes the method
        /// return Offline instead of sending. Exceptions from synchronization or the client are not
        /// caught here.
        /// </summary>
        public async Task<ServiceResult> CreateDocument()
        {
            _Log.LogDebug($"DocumentationService - Preparing to create document, Connected: {_AppService.Connected}, ClaimId: {_ClaimsService.SelectedClaim?.Id}");

            if (_AppService.Connected)
            {
                // Awaited, so the document request is sent only after synchronization has
                // finished.
                await _SynchronizationService.SynchronizeClaimInspection(_ClaimsService.SelectedClaim?.Id);
            }

            _Log.LogDebug($"DocumentationService - Sending HTTP request to create document, Connected: {_AppService.Connected}, ClaimId: {_ClaimsService.SelectedClaim?.Id}");

            if (_AppService.Connected)
            {
                var result = await _DocumentationServiceClient.CreateDocument(_ClaimsService.SelectedClaim
                    .Id);

                return result;
            }

            return new ServiceResult
            {
                Status = Shared.Enums.ServiceResultStatus.Offline
            };
        }

		/// <summary>
		/// Follows the same flow as CreateDocument; the reports dictionary is passed to the client
		/// unchanged along with the selected claim's id.
		/// </summary>
		public async Task<ServiceResult> CreatePartialDocument(Dictionary<string, bool> reports)
		{
			_Log.LogDebug($"DocumentationService - Preparing to create partial document, Connected: {_AppService.Connected}, ClaimId: {_ClaimsService.SelectedClaim?.Id}");

			if (_AppService.Connected)
			{
				// Awaited, so the partial document request starts only once synchronization has
				// completed.
				await _SynchronizationService.SynchronizeClaimInspection(_ClaimsService.SelectedClaim?.Id);
			}

			_Log.LogDebug($"DocumentationService - Sending HTTP request to create partial document, Connected: {_AppService.Connected}, ClaimId: {_ClaimsService.SelectedClaim?.Id}");

			if (_AppService.Connected)
			{
				var result = await _DocumentationServiceClient.CreatePartialDocument(_ClaimsService.SelectedClaim.Id, reports);

				return result;
			}

			return new ServiceResult
			{
				Status = Shared.Enums.ServiceResultStatus.Offline
			};
		}

		#endregion Public Methods
	}
}
