using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Extensions;

/// <summary>
/// Maps a <see cref="ClaimStatusId"/> to the StatusId Guid the server sends and back:
/// the status number written as the last group of an otherwise empty Guid (New = ...-000000000010).
/// </summary>
public static class ClaimStatusExtensions
{
    /// <summary>
    /// The StatusId Guid of a status.
    /// </summary>
    public static Guid GetGuid(this ClaimStatusId status) => Guid.Parse($"00000000-0000-0000-0000-{(int)status:D12}");

    /// <summary>
    /// The status a StatusId Guid names; an unknown Guid gives default(ClaimStatusId), which matches no status.
    /// </summary>
    public static ClaimStatusId ToStatus(this Guid statusId) =>
        Enum.GetValues<ClaimStatusId>().FirstOrDefault(s => s.GetGuid() == statusId);
}
