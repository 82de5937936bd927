using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.Shared.Models.Documentation;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The documentation service client.
    /// </summary>
    public class DocumentationServiceClient : BaseClient, IDocumentationServiceClient
    {
        /// <summary>
        /// Both document calls share this base route.
        /// </summary>
        private const string URL = "documentation/api/v1-documentation/Documentation";
        private readonly IRestService _RestService;
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentationServiceClient"/> class.
        /// </summary>
        public DocumentationServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        /// <summary>
        /// Creates the claim document.
        /// </summary>
        /// <param name="claimId">The claim identifier.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> CreateDocument(Guid? claimId)
        {
            // A GET request asks the server to create the full report for the claim. A null
            // claimId leaves the final segment empty.
            return HandleResponse(_RestService.GetAsync<ServiceResult>($"{URL}/{claimId}"));
        }

        /// <summary>
        /// Creates a partial document.
        /// </summary>
        /// <param name="claimId">The claim identifier.</param>
        /// <param name="reports">The reports to include.</param>
        public Task<ServiceResult> CreatePartialDocument(Guid? claimId, Dictionary<string, bool> reports)
        {
            // The dictionary maps each report key to whether it is included, and it is posted
            // together with the claim id.
            return HandleResponse(_RestService.PostAsync<ServiceResult, PartialReport>($"{URL}/GetPartialReport", new PartialReport { ClaimId = claimId, Reports = reports }));
        }
    }
}
