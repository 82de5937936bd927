using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models;
using System;

namespace Lightning.MAUI.Core.Services.Clients.ClaimInspection
{
    /// <inheritdoc />
    /// <summary>
    /// The base class that defines a REST service client for making calls to the webbApi for ClaimInspection bulk CRUD operations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseClaimInspectionClient<T> : BulkCrudClient<T, Guid?, Guid> where T : IBulkSharedModel<Guid?, Guid>
    {
        /// <summary>
        /// Claim inspection clients get bulk CRUD with Guid? ids and Guid as the second key type,
        /// all under the "inspection" service.
        /// </summary>
        protected BaseClaimInspectionClient(IRestService restService) : base(restService, "inspection") { }
    }
}
