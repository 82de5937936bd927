using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Lightning.MAUI.Core.Services.Clients.ActivityLog
{
    public sealed class ActivityLogServiceClient : BaseClient, IActivityLogServiceClient
    {
        /// <summary>
        /// The action name is part of this constant, so the claim id is the only segment appended
        /// after it.
        /// </summary>
        private const string URL = "api/v1-claim/claim/GetActivityLog";

        private readonly IRestService _restService;

        /// <summary>
        /// Constructs this service client and injects the rest service implementation.
        /// </summary>
        /// <param name="restService">The IRestService implmentation to use for communication with the web server.</param>
        public ActivityLogServiceClient(IRestService restService)
        {
            _restService = restService;
        }

        #region IActivityLogServiceClient

        public Task<ServiceResult<List<ActivityLogData>>> GetActivityLogs(Guid claimId)
        {
            // Reads with roleLevel 1 and produces '.../GetActivityLog/{claimId}'. The reply is a
            // List rather than the IList used by the other clients.
            return HandleResponse(
                _restService.GetAsync<ServiceResult<List<ActivityLogData>>>(1,$"{URL}/{claimId}"));
        }

        #endregion IActivityLogServiceClient
    }
}
