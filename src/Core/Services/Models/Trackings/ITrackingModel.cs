using Lightning.MAUI.Core.Services.Contracts;

namespace Lightning.MAUI.Core.Services.Models.Trackings;

/// <summary>
/// Marks the tracking models, which sync through ISynchronizerNew and ICrudNew.
/// </summary>
public interface ITrackingModel
	: ISharedModel<Guid?>, ICrudNew
{
}
