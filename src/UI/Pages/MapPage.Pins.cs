using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Location;
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.Extensions;
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using CollectionView = Microsoft.Maui.Controls.CollectionView;
using Location = Microsoft.Maui.Devices.Sensors.Location;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Lightning.MAUI.UI.Pages;

public partial class MapPage : BasePage
{
    const double RADIUS = 0.0002;
    const double RAD_PER_DEGREE = System.Math.PI / 180.0;
    private readonly ILegacyThreadDispatcher _legacyThreadDispatcher;
    private Dictionary<long, List<Claim>> _claimClusters;
    private List<StateGeoLocation> _StateGeoLocations = [];
    private bool legendOpen = false;
    private MapViewModel _viewModel;
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.PropertyChanged -= OnPropertyChanged;
    }

    private void OnPinClickedHandler(object sender, Claim e)
    {
        // The panel opens off the UI thread, and the pin tap does not wait for it.
        Task.Run(async () =>
        {
            await _viewModel.OpenClaimPanel(e);
        }).ConfigureAwait(false);
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MapViewModel.MapVisibleRegion):
                MyMap.MoveToRegion(_viewModel.MapVisibleRegion.ConvertToMapSpanWithZoom(.9));
                break;
            case nameof(MapViewModel.AllClaims):
                AddClaimsToMap();
                break;
        }
    }

    private void ProcessCollectionChanged()
    {
        AddClaimsToMap();
        //Set the new list.  
        ListViewClaims.ItemsSource = _viewModel.AllClaims.OrderByDescending(claim => claim.AssignedDate)
          .ThenBy(x => x.ClaimNo);
    }

    private async void AddClaimsToMap()
    {
        // The map is locked and the spinner runs until the new pins are in place, so taps cannot
        // land on pins that are being replaced.
        MyMap.IsEnabled = false;
        MapLoadingIndicator.IsRunning = true;
        // The short pause gives the spinner a chance to show before clustering starts.
        await Task.Delay(GetPlotDelayForClustersMs());
        await CreateClusters();
        await PlotClusters();
        MyMap.IsEnabled = true;
        MapLoadingIndicator.IsRunning = false;
    }

    private async Task<StateGeoLocation> GetStateLocation(string twoLetterStateCode)
    {
        if (_StateGeoLocations.Count == 0) await LoadStateLocationGeoData();

        try
        {
            // A null state code throws inside the lookup and ends up as a null result through the
            // catch.
            return _StateGeoLocations.FirstOrDefault(geoLoc =>
                geoLoc.StateCode == twoLetterStateCode.ToUpper());
        }
        catch (Exception)
        {
            return null;
        }
    }

    private async Task LoadStateLocationGeoData()
    {
        await using var stream = await FileSystem.OpenAppPackageFileAsync("StateGeoCoords.csv");
        using var reader = new StreamReader(stream);

        var stateGeoLocations = new List<StateGeoLocation>();
        while (!reader.EndOfStream)
        {
            var line = await reader.ReadLineAsync();
            if (string.IsNullOrWhiteSpace(line)) continue;
            var values = line.Split(',');
            // Rows with fewer than three fields or non-numeric coordinates are skipped, so a text
            // header row is dropped as well.
            if (values.Length >= 3 &&
                double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude) &&
                double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                stateGeoLocations.Add(new StateGeoLocation
                {
                    StateCode = values[0].Trim(),
                    Latitude = latitude,
                    Longitude = longitude
                });
            }
        }
        // The list is assigned only after the whole file is read, so a lookup never sees a
        // half-filled list.
        _StateGeoLocations = stateGeoLocations;
    }

    private async Task CreateClusters()
    {
        //Create a new dictionary each time. The dictionary of pins will pass redundant information. Like pins on the ocean nobody cares about, pin on the same spot, etc...
        //We need to 
        _claimClusters = new Dictionary<long, List<Claim>>();
        //update the list of locations we need to keep track of.
        foreach (var claim in _viewModel.AllClaims.OrderBy(c => c.GeoKey))
        {
            // Some claims do not have a geo-location. Therefore we will use the state provided by the claim. We can only add the
            // claim if a state was provided; this should always be the case.
            if (claim.GeoKey == 0)
            {
                // The first claim without a geo-location loads the state file. Later lookups reuse
                // the loaded list.
                var stateGeoLocation = await GetStateLocation(claim.State);
                if (stateGeoLocation is not null)
                {
                    // If the state is not found, the claim keeps whatever latitude and longitude
                    // it already had.
                    claim.Latitude = stateGeoLocation.Latitude;
                    claim.Longitude = stateGeoLocation.Longitude;
                }
            }

            // Claims are grouped only by GeoKey. Every claim with GeoKey 0 falls into the same
            // group, including those moved to a state centre.
            if (_claimClusters.ContainsKey(claim.GeoKey))
            {
                _claimClusters[claim.GeoKey].Add(claim);
            }
            else
            {
                _claimClusters.Add(claim.GeoKey, [claim]);
            }
        }
    }

    private async Task PlotClusters()
    {
        if (_claimClusters is null) return;

        var pins = new List<ClaimPin>();
        //Plot the final pins. Each geo location may have multiple pins or one pin.
        foreach (var geoKey in _claimClusters.Keys)
        {
            // Closed claims are hidden only when they stand alone. Closed claims in a shared spot
            // are still plotted.
            if (_claimClusters[geoKey].Count == 1)
            {
                // Process a cluster of size 1, meaning there is only one member of the cluster.
                // Proceed to process it and add it to the map.
                var claim = _claimClusters[geoKey].FirstOrDefault();
                
                // Do not show a pin if the claim is closed.
                if(claim is null || claim.StatusId.ToStatus() == ClaimStatusId.Closed)
                    continue;
                
                pins.Add(new ClaimPin
                {
                    Label = "Details...",
                    Location = new Location(claim.Latitude, claim.Longitude),
                    ClaimProgress = ClaimProgressCalculator.ClaimProgress(claim),
                    Claim = claim,
                    PinClickedCommand = new Command(() => { _viewModel.OpenClaimPanel(claim); })
                });
            }
            else
            {
                // Every claim in a shared spot gets an equal slice of a full circle. For example,
                // 4 claims give a step of π/2, so they sit at 0°, 90°, 180° and 270° around the
                // spot.
                var angleStep = 2 * Math.PI / _claimClusters[geoKey].Count;
                //We iterate a second to distribute the claims in a circle. 
                for (var i = 0; i < _claimClusters[geoKey].Count; i++)
                {
                    var claim = _claimClusters[geoKey][i];
                    //We get a arc of a circle and slightly compensate for pins. At this distance 4 decemial places per coordinate will remove most overlap.
                    //Rounding is done to ensure calculations fit into a decimal
                    var a = angleStep * i;
                    // Each offset is at most RADIUS (0.0002 degrees). The first claim (i = 0) gets
                    // the whole radius on the cosine term and none on the sine term.
                    var dlon = Math.Cos(a) * RADIUS;
                    var dlat = Math.Sin(a) * RADIUS;
                    pins.Add(new ClaimPin
                    {
                        Label = "Details...",
                        Location = new Location(Math.Round(claim.Latitude, 4) + dlat,
                            Math.Round(claim.Longitude, 4)
                            + dlon),
                        ClaimProgress = ClaimProgressCalculator.ClaimProgress(claim),
                        Claim = claim,
                        PinClickedCommand = new Command(() => { _viewModel.OpenClaimPanel(claim); })
                    });
                }
            }
        }

        // The pins are built first and the map collection is changed only on the main thread.
        // Clearing first means pins from the previous run never stay on the map.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            MyMap.Pins.Clear();
            foreach (var pin in pins)
                MyMap.Pins.Add(pin);
        });
    }

    private async void LegendToggleClicked(object sender, EventArgs e)
    {
        // The button stays disabled until the animation ends, so a second tap cannot start a
        // second animation against the same legendOpen state.
        toggleLegendButton.IsEnabled = false;
        if (legendOpen)
        {
            toggleLegendButton.Source = ImageSource.FromFile("open_legend_button.png");
            toggleLegendButton.WidthRequest = 40;
            LegendContents.Opacity = 0;

            // Closing slides the legend back over 250 ms, and the map-type button fades back in
            // 200 ms into that slide.
            await Task.WhenAll([
                Legend.TranslateTo(0, Legend.TranslationY, 250, Easing.SpringIn),
                Task.Run(async () =>
                {
                    await Task.Delay(200);
                    await toggleMapTypeButton.FadeTo(1, 0, null);
                })
            ]);

            toggleMapTypeButton.IsEnabled = true;
        }
        else
        {
            toggleLegendButton.Source = ImageSource.FromFile("close_legend.png");
            toggleLegendButton.WidthRequest = 28;
            LegendContents.Opacity = 1;
            // The map-type button is disabled while hidden behind the open legend.
            toggleMapTypeButton.IsEnabled = false;

            // Opening snaps the legend to the right with no duration, leaving 28 units visible to
            // match the close button's width.
            await Task.WhenAll(
                Legend.TranslateTo(Width - 28, Legend.TranslationY, 0, Easing.SpringOut),
                toggleMapTypeButton.FadeTo(0, 150, null)
            );
        }

        // The flag flips only after the animation, so the view model is told the final state.
        legendOpen = !legendOpen;
        _viewModel.LegendToggled(legendOpen);
        toggleLegendButton.IsEnabled = true;
    }

    protected override bool OnBackButtonPressed()
    {
        //If claim panel is closed the back button is consumed.
        if (!_viewModel.IsClaimPanelOpen)
        {
            // The back button is always consumed. When no panel is open, nothing happens.
            return true;
        }

        //Back button works when claim panel is up, close it. Returning true prevents 'going back' as the panel is open.
        HideSearchBarKeyboard();
        // When a panel is open, back closes the panel instead of leaving the page.
        _viewModel.CloseClaimPanel();
        return true;
    }

    public void SearchTextChanged(object sender, TextChangedEventArgs eventArgs)
    {
        //Hide the keyboard when the text is cleared using the search bars clear 
        if (string.IsNullOrWhiteSpace(eventArgs.NewTextValue))
        {
            HideSearchBarKeyboard();
        }
    }

    private void MyMap_MapClicked(object sender, MapClickedEventArgs e)
    {
        //no need to check if the search bar is active keyboard anymore. ALWAYS hide when map clicked. This prevents duplicate check when hiding.
        HideSearchBarKeyboard();
        _viewModel.CloseClaimPanel();
    }

    private void SearchButtonPressed(object sender, EventArgs eventArgs)
    {
        // Unfocusing dismisses the keyboard; the search itself runs through the bound
        // SearchCommand.
        SearchBar.Unfocus();
        HideSearchBarKeyboard();
    }

    /// <summary>
    /// Close the keyboard if it is open. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eventArgs"></param>
    private void InactiveArea_Tapped(object sender, TappedEventArgs eventArgs)
    {
        HideSearchBarKeyboard();
    }

    /// <summary>
    /// Hides the search bar's keyboard.
    /// Helper method removes code duplication
    /// </summary>
    private void HideSearchBarKeyboard()
    {
        // Both hide calls are made and not awaited, so the caller continues right away.
        SearchBar.HideSoftInputAsync(CancellationToken.None);
        SearchBar.HideKeyboardAsync(CancellationToken.None);
    }

    private int GetPlotDelayForClustersMs()
    {
        return 100;
    }
}
