#nullable enable
using System.ComponentModel;
using CommunityToolkit.Maui.Core;

namespace Lightning.MAUI.UI.Pages;

public partial class MapPage : BasePage
{
    public MapPage()
    {
        InitializeComponent();
        // The switch tests DeviceInfo.Platform in when-guards because DevicePlatform is a struct
        // compared by equality, not a constant usable as a case label.
        switch (DeviceInfo.Platform)
        {
            case var _ when DeviceInfo.Platform == DevicePlatform.Android:
                StatusBarHelper.SetStatusBarColor(this, Colors.Black);
                StatusBarHelper.SetCaughtStatusBarIconColor(this, Colors.White);
                break;

            case var _ when DeviceInfo.Platform == DevicePlatform.iOS:
                StatusBarHelper.SetCaughtStatusBarIconColor(this, Colors.Black);
                break;

            default:
                break;
        }
        
        ((INotifyPropertyChanged)viewModel).PropertyChanged += ViewModel_PropertyChanged;
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Both checks run independently, so one notification with a matching name triggers only
        // its own handler; other property names are ignored.
        if (e.PropertyName == nameof(viewModel.Snackbar))
        {
            ShowSnackbar();
        }
        
        if (e.PropertyName == nameof(viewModel.IsMapViewVisible))
        {
            ShowMapOrList();
        }
    }

    private void ShowMapOrList()
    {
        // Exactly one of the two views stays visible; hiding before showing avoids both being
        // visible at once.
        if (viewModel.IsMapViewVisible)
        {
            ToggledListView.IsVisible = false;
            ToggledMapView.IsVisible = true;
        }
        else
        {
            ToggledMapView.IsVisible = false;
            ToggledListView.IsVisible = true;
        }
    }
}
