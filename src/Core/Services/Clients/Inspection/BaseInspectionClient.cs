using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models;
using System;

namespace Lightning.MAUI.Core.Services.Clients.Inspection
{
    /// <summary>
    /// The base class that defines a REST service client for making calls to the webbApi for Inspection read operations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseInspectionClient<T> : BaseReadOnlyClient<T, Guid?> where T : ISharedModel<Guid?>
    {
        /// <summary>
        /// Every inspection read client shares the "inspection" service segment and Guid? keys.
        /// Subclasses only choose the model type.
        /// </summary>
        protected BaseInspectionClient(IRestService restService) : base(restService, "inspection") { }
    }
}
