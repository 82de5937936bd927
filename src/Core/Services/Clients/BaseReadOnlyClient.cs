using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <summary>
    /// Reads items from "{service}/api/v1-{service}/{ControllerName}", the same route shape as
    /// <see cref="CrudClient{T, TId}"/>.
    /// </summary>
    public abstract class BaseReadOnlyClient<T, TId> : BaseClient, IReadyOnlyClient<T, TId> where T : ISharedModel<TId>
    {
        private readonly string _serviceName;
        protected readonly IRestService _restService;

        protected BaseReadOnlyClient(IRestService restService, string serviceName)
        {
            _restService = restService;
            _serviceName = serviceName;
        }

        /// <summary>
        /// The model's CLR type name unless overridden.
        /// </summary>
        protected virtual string ControllerName => typeof(T).Name;

        protected virtual string GetAllActionName => "all";

        protected virtual string? Url => $"{_serviceName}/api/v1-{_serviceName}/{ControllerName}";

        /// <summary>
        /// GET "{Url}/{GetAllActionName}".
        /// </summary>
        public virtual Task<ServiceResult<IList<T>>> RetrieveAll()
        {
            return HandleResponse(_restService.GetAsync<ServiceResult<IList<T>>>($"{Url}/{GetAllActionName}"));
        }

        /// <summary>
        /// GET "{Url}/{id}".
        /// </summary>
        public virtual Task<ServiceResult<T>> Retrieve(TId id)
        {
            return HandleResponse(_restService.GetAsync<ServiceResult<T>>($"{Url}/{id}"));
        }
    }
}
