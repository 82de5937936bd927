/*
 * Claim details view model contract: the claims service, header menu options, and an async details
 * command with its label text.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;

namespace Lightning.MAUI.Core.ViewModels.Details;

public interface IClaimDetailsViewModel
{
	IClaimsService ClaimsService { get; }
	ObservableCollection<MenuItem> ClaimHeaderOptions { get; }
	AsyncRelayCommand DetailsCommand { get; }
	string DetailsCommandText { get; }
}
