using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.MAUI.Core.Services.Clients.TimeNotesExpenses
{
    /// <summary>
    /// Reads WorkCode items keyed by string from the "claim" service, through the GetCompanyDetails
    /// action of the QuanoVel controller.
    /// </summary>
    public sealed class ActivityCodeClient : BaseReadOnlyClient<WorkCode, string>
    {
        public ActivityCodeClient(IRestService restService) : base(restService, "claim") { }

        protected override string ControllerName
        {
            get { return "QuanoVel"; }
        }

        protected override string GetAllActionName
        {
            get { return "GetCompanyDetails"; }
        }
    }
}
