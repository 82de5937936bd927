using Lightning.MAUI.Core.Shared.Enums;

namespace Lightning.MAUI.Core.Helpers;

/// <summary>
/// Result status names as the contents report reads them.
/// </summary>
public static class StatusCodes
{
    public const ServiceResultStatus Success = ServiceResultStatus.Success;
}
