using Lightning.MAUI.Core.Contracts;

namespace Lightning.MAUI.Core.Synchronizers;

/// <summary>
/// Uploads the pending time, notes and expense entries.
/// </summary>
public interface ITneEntrySynchronizer : IComplexSynchronizer
{
}
