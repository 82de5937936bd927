/*
 * Submits one time-notes-expenses entry to the QuanoVel controller of the claim service and
 * returns a list of submit results.
 */
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using TneEntry = Lightning.MAUI.Core.Services.Models.TimeNotesExpenses.TneEntry;

namespace Lightning.MAUI.Core.Services.Clients
{
    public sealed class QuanoVelServiceClient : BaseClient, IQuanoVelServiceClient
    {
        #region Constants

        /// <summary>
        /// The route starts with the claim/ service segment; the SaveTimeLine action is appended
        /// per call.
        /// </summary>
        private const string URL = "claim/api/v1-claim/QuanoVel";

        #endregion Constants

        #region Private Properties

        private readonly IRestService _restService;

        #endregion Private Properties

        #region Constructor

        public QuanoVelServiceClient(IRestService restService)
        {
            _restService = restService;
        }

        #endregion Constructor

        #region IQuanoVelServiceClient

        public Task<ServiceResult<IList<SubmitTneResult>>> SubmitTneEntryAsync(TneEntry tneEntry)
        {
            // The body is posted as a List<TneEntry>, so the single entry is wrapped in a one-item
            // list; the task goes through HandleResponseWithDeniedCheck rather than the plain
            // HandleResponse.
            return HandleResponseWithDeniedCheck(
                _restService.PostAsync<ServiceResult<IList<SubmitTneResult>>, List<TneEntry>>($"{URL}/SaveTimeLine", new List<TneEntry> { tneEntry }));
        }

        #endregion
    }
}
