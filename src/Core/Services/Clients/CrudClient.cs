using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// The crud client.
    /// </summary>
    public abstract class CrudClient<T, TId> : BaseClient, ICrudClient<T, TId> where T : ISharedModel<TId>
    {
        /// <summary>
        /// Used twice in Url, once as the route prefix and once inside the versioned segment.
        /// </summary>
        private readonly string _serviceName;
        protected readonly IRestService _RestService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrudClient{T, TId}" /> class.
        /// </summary>
        protected CrudClient(IRestService restService, string serviceName)
        {
            _RestService = restService;
            _serviceName = serviceName;
        }

        /// <summary>
        /// The last segment is the model's CLR type name, so renaming the class changes the route.
        /// Example: service "claim" with type Claim gives "claim/api/v1-claim/Claim".
        /// </summary>
        protected virtual string Url => $"{_serviceName}/api/v1-{_serviceName}/{typeof(T).Name}";

        /// <summary>
        /// Creates the item.
        /// </summary>
        public Task<ServiceResult> Create(T item)
        {
            return HandleResponse(_RestService.PostAsync<ServiceResult, T>($"{Url}", item));
        }

        /// <summary>
        /// Retrieves the item.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The <see cref="ServiceResult{T}"/>.</returns>
        public Task<ServiceResult<T>> Retrieve(TId id)
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<T>>($"{Url}/{id}"));
        }

        /// <summary>
        /// Retrieves all items.
        /// </summary>
        /// <returns>The <see cref="ServiceResult{T}"/>.</returns>
        public Task<ServiceResult<IList<T>>> RetrieveAll()
        {
            // The same path as the bulk routes, "{Url}/all".
            return HandleResponse(_RestService.GetAsync<ServiceResult<IList<T>>>($"{Url}/all"));
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        public Task<ServiceResult> Update(T item)
        {
            return HandleResponse(_RestService.PutAsync<ServiceResult, T>($"{Url}", item));
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        public Task<ServiceResult> Delete(T item)
        {
            // Only the Id of the item is used, and the rest of the item is never sent.
            return Delete(item.Id);
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        public Task<ServiceResult> Delete(TId id)
        {
            // Single delete passes the id in the query string, while retrieve puts it in the path.
            // A null id yields "?id=" with no value.
            return HandleResponse(_RestService.DeleteAsync<ServiceResult>($"{Url}?id={id}"));
        }
    }
}
