/*
 * Common page view model contract with change notification: a busy flag, page name and title, menu
 * options, and a write-only cleanup action.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.Core.ViewModels;


public interface IBasePageViewModel
	: INotifyPropertyChanged
{
	bool IsBusy { get; set; }
	string PageName { get; }
	string PageTitle { get; }
	Action? CleanupAction { set; }
	ObservableCollection<MenuItem> MenuOptions { get; }
}
