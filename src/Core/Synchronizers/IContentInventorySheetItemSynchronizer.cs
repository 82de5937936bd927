using Lightning.MAUI.Core.Contracts;

namespace Lightning.MAUI.Core.Synchronizers;

/// <summary>
/// Uploads the contents inventory sheet items queued for sync.
/// </summary>
public interface IContentInventorySheetItemSynchronizer : IComplexSynchronizer
{
}
