/*
 * Report page view model contract: area name, icon, status and path, an optional hint, completion
 * state, and commands to complete, continue or tap items.
 */
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public interface IReportPageViewModel
{
	string AreaIconUrl { get; }
	string AreaName { get; }
	string AreaStatus { get; }
	string Path { get; }
	string Hint { get; }
	bool HasHint { get; }
	bool CompleteButtonVisible { get; }
	CompleteButtonStyle CompleteButtonStyle { get; }
	AsyncRelayCommand CompleteOrContinueCommand { get; }
	bool CanComplete { get; }
	/// <summary>
	/// The tapped item parameter is nullable, so handlers must accept null.
	/// </summary>
	AsyncRelayCommand<ItemViewModel?> ItemTappedCommand { get; }
}
