using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Services.Clients.Inspection
{
    /// <inheritdoc />
    /// <summary>
    /// Provides access to the read functions for Form.
    /// </summary>
    public sealed class FormClient : BaseInspectionClient<Form>
    {
        /// <inheritdoc />
        /// <summary>
        /// Constructs this service client and injects the rest service implementation.
        /// </summary>
        /// <param name="restService">The IRestService implmentation to use for communication with the web server.</param>
        public FormClient(IRestService restService) : base(restService) { }
    }
}
