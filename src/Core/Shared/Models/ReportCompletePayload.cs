/*
 * Payload carrying the URL of a completed report as a string.
 */
namespace Lightning.MAUI.Core.Shared.Models
{
    public class ReportCompletePayload : BasePayload
    {
        public string UrlToReport { get; set; }
    }
}
