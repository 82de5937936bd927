using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// Adds list-wide create, retrieve, update and delete on top of the single-item routes, all
    /// sent to BulkUrl.
    /// </summary>
    public abstract class BulkCrudClient<T, TId, TBulkId> : CrudClient<T, TId>, IBulkCrudClient<T, TId, TBulkId>
        where T : IBulkSharedModel<TId, TBulkId>
    {
        protected BulkCrudClient(IRestService restService, string serviceName) : base(restService, serviceName)
        {
        }

        /// <summary>
        /// Derived from Url, so an override of Url moves the bulk routes with it. Example:
        /// "svc/api/v1-svc/Item" gives "svc/api/v1-svc/Item/all".
        /// </summary>
        protected virtual string BulkUrl => Url + "/all";

        /// <summary>
        /// Creates a list of items.
        /// </summary>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> BulkCreate(IList<T> items)
        {
            return HandleResponse(_RestService.PostAsync<ServiceResult, IList<T>>(BulkUrl, items));
        }

        /// <summary>
        /// Bulk retrieves the items.
        /// </summary>
        /// <param name="bulkId">The bulk identifier.</param>
        /// <returns>The <see cref="ServiceResult{T}"/>.</returns>
        public Task<ServiceResult<IList<T>>> BulkRetrieve(TBulkId bulkId)
        {
            // The bulk identifier is formatted straight into the path, so a null value leaves an
            // empty final segment.
            return HandleResponse(_RestService.GetAsync<ServiceResult<IList<T>>>($"{BulkUrl}/{bulkId}"));
        }

        /// <summary>
        /// Bulk updates the list of items.
        /// </summary>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> BulkUpdate(IList<T> items)
        {
            return HandleResponse(_RestService.PutAsync<ServiceResult, IList<T>>(BulkUrl, items));
        }

        /// <summary>
        /// Bulk deletes the items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> BulkDelete(IList<T> items)
        {
            // Only the ids are sent, so two items with the same Id become a duplicate id in the
            // request.
            var ids = items.Select(x => x.Id).ToList();
            return BulkDelete(ids);
        }

        /// <summary>
        /// Bulk deletes the items.
        /// </summary>
        /// <param name="ids">The identifiers.</param>
        /// <returns>The <see cref="ServiceResult"/>.</returns>
        public Task<ServiceResult> BulkDelete(IList<TId> ids)
        {
            // Ids go over the wire as strings. A null id in the list throws here, before any
            // request is made.
            var toDelete = ids.Select(s => s.ToString()).ToList();
            return HandleResponse(_RestService.DeleteAsync<ServiceResult, IList<string>>(BulkUrl, toDelete));
        }
    }
}
