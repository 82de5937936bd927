using Lightning.MAUI.Core.Enums;

namespace Lightning.MAUI.Core.ViewModels;

/// <summary>
/// Provides notification functionality to the UI for displaying a message.
/// </summary>
public interface INotifyUserViewModel
{
	/// <summary>
	/// Kind of the top info message shown when it is visible.
	/// </summary>
	TopInfoMessageType TopInfoMessageType { get; }
	bool TopInfoMessageVisible { get; }
}
