/*
 * Declares a service that resolves a deep link for a report item and checks whether one is stored
 * locally for a claim and report type. It raises property-change events and a HoverJobSubmitted
 * event.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.ViewModels.Hover;
using System.ComponentModel;

namespace Lightning.MAUI.Core.Services;

public interface IHoverService : INotifyPropertyChanged, INotifyPropertyChanging
{
    Task<string> GetDeepLinkForClaim(IHoverReportItem hoverReport);

    Task<bool> HasDeepLinkLocally(Guid claimId, HoverReportType reportType);

    event EventHandler<IHoverReportItem> HoverJobSubmitted;
}
