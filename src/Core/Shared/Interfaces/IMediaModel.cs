using Lightning.MAUI.Core.Services.Models;

namespace Lightning.MAUI.Core.Shared.Interfaces;

/// <summary>
/// Marks the media models (assets and their categories).
/// </summary>
public interface IMediaModel<TId>
	: ISharedModel<TId>
{
}
