/*
 * Creates HoverJob rows for the caller's claim, deep link and report type. The key always comes
 * from the injected IIdProvider, not from the caller.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Framework.DataProvider;

namespace Lightning.MAUI.Core.Services.Models.Hover;

/// <summary>
/// Builds new hover jobs with an Id from the injected provider.
/// </summary>
public sealed class HoverJobFactory : IHoverJobFactory
{
    private readonly IIdProvider _idProvider;

    public HoverJobFactory(IIdProvider idProvider)
    {
        _idProvider = idProvider;
    }

    public HoverJob New(Guid claimId, string deepLink, HoverReportType reportType)
    {
        // No values are checked, so a null deep link or an empty claim Id is stored as given.
        return new HoverJob
        {
            Id = _idProvider.GetGuid(),
            ClaimId = claimId,
            HoverDeepLink = deepLink,
            ReportType = reportType
        };
    }
}
