/*
 * Builds a claims map screen in code and connects it to a MapViewModel taken from the binding
 * context. The constructor runs InitializeComponent, which builds every control, places the map
 * and sets the status bar. CreateContent and CreateTitleView store the controls other methods need
 * in the layout fields and bind most visibility, text and commands to view-model properties by
 * name. Changes to Snackbar and IsMapViewVisible reach the page through ViewModel_PropertyChanged,
 * which fades in the snackbar or swaps the map and the list. The map type button flips lastMapType
 * between street and hybrid and reports the new type in a toast.
 */
using Lightning.MAUI.Core.Framework.Threading;
using Lightning.MAUI.Core.Services;
using System.ComponentModel;
using Lightning.MAUI.Core;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.Services.Models.Claims;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ImageSourceConverter = FFImageLoading.Maui.ImageSourceConverter;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Controls.Maps;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.Helpers;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Lightning.MAUI.UI.Pages;

public partial class MapPage : BasePage
{
    #region Constructors

    /// <summary>
    /// The order matters: InitializeComponent must create MyMap and the other layout fields before
    /// the lines below use them, and the view model is read from the binding context the base page
    /// has already set.
    /// </summary>
    public MapPage()
    {
        // Every step is inside one try block, so the first failure skips all the steps after it.
        // For example, a missing MapTypeStandard resource leaves the status bar colours unset, and
        // the exception is only recorded.
        try
        {
            InitializeComponent();
            // GetService returns null instead of throwing when the dispatcher is not registered.
            _legacyThreadDispatcher = App.ServiceProvider.GetService<ILegacyThreadDispatcher>();
            // Hides the back arrow and clears its title, so this page shows no way back in a
            // navigation stack.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // A direct cast: a binding context of another type throws, which the catch records. A
            // null binding context gives a null _viewModel, and the next line then throws.
            _viewModel = (MapViewModel)BindingContext;
            // The view model calls back into ProcessCollectionChanged through this delegate when
            // it has claims to put on the map.
            _viewModel.AddClaimsToMapAction = ProcessCollectionChanged;
            ((INotifyPropertyChanged)_viewModel).PropertyChanged += ViewModel_PropertyChanged;
            // This first move uses the view model's default span with the zoom helper applied.
            // InitializeMap later moves the map to InitialPosition.
            MyMap.MoveToRegion(MapViewModel.DefaultInitialMapSpan.ConvertToMapSpanWithZoom(.9));

            // A span centred on latitude 0 and longitude 0, 180 degrees tall and 360 degrees wide,
            // so it covers the whole globe.
            InitialPosition = new MapSpan(
                new Location(0, 0),
                180, 360);

            // Overrides the Street type set in CreateContent with the value stored under
            // MapTypeStandard in the application resources. The resource indexer throws if that
            // key is missing.
            MyMap.MapType = (MapType)Application.Current.Resources[MapTypeStandardKey];

            // Each case uses a discard pattern, so only the when guard decides the match. Android
            // gets a black bar with white icons, iOS gets only black icons, and any other platform
            // is left unchanged.
            switch (DeviceInfo.Platform)
            {
                case var _ when DeviceInfo.Platform == DevicePlatform.Android:
                    StatusBarHelper.SetStatusBarColor(this, Colors.Black);
                    StatusBarHelper.SetStatusBarIconColor(this, Colors.White);
                    break;

                case var _ when DeviceInfo.Platform == DevicePlatform.iOS:
                    StatusBarHelper.SetStatusBarIconColor(this, Colors.Black);
                    break;

                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // The exception is recorded and not rethrown, so the page still opens with whatever
            // steps had completed.
            Sentry.RecordException(ex, "Main Page - Constructor");
        }
    }

    #endregion

    #region Data

    /// <summary>
    /// Keys of application resources that hold MapType values. They are compared against the map's
    /// current type and are not used as literal types.
    /// </summary>
    const string MapTypeSatelliteKey = "MapTypeSatellite";
    const string MapTypeStandardKey = "MapTypeStandard";

    /// <summary>
    /// File names of the map pin images for each claim status.
    /// </summary>
    public static readonly string ContactedClaimPinIcon = "inspected_pin.png";
    public static readonly string NewClaimPinIcon = "new_claim_pin.png";
    public static readonly string SubmittedClaimPinIcon = "submitted_pin.png";
    public static readonly string ReassignedClaimPinIcon = "reassigned_pin.png";
    public static readonly string RejectedClaimPinIcon = "rejected_pin.png";

    /// <summary>
    /// Legend images, one per claim status. CreateContent adds all six of them to the legend strip.
    /// </summary>
    public static readonly string ContactedClaimLegendIcon = "contacted_legend.png";
    public static readonly string NewClaimLegendIcon = "new_claim_legend.png";
    public static readonly string SubmittedClaimLegendIcon = "submitted_legend.png";
    public static readonly string ReassignedClaimLegendIcon = "reassigned_legend.png";
    public static readonly string RejectedClaimLegendIcon = "rejected_legend.png";
    public static readonly string InspectedClaimLegendIcon = "inspected_legend.png";

    /// <summary>
    /// Image file names for the location action in its offline and online states.
    /// </summary>
    public static readonly string LocationIconOffline = "location_action_off.png";
    public static readonly string LocationIconOnline = "location_action_on.png";

    /// <summary>
    /// Holds 0 for the street map and 1 for the hybrid map. ToggleMapType flips it, and
    /// InitializeMap re-derives it only under the light theme.
    /// </summary>
    int lastMapType;
    #endregion

    #region Properties

    /// <summary>
    /// Resolved from the service provider on every read. GetRequiredService throws if
    /// IClaimsService is not registered.
    /// </summary>
    public IClaimsService ClaimsService =>
        App.ServiceProvider.GetRequiredService<IClaimsService>();

    /// <summary>
    /// Gives null when the base view model is not a MapViewModel. ResetState reads this property,
    /// while the other methods use _viewModel.
    /// </summary>
    public new MapViewModel ViewModel => base.ViewModel as MapViewModel;

    /// <summary>
    /// Get-only, so it is assigned once in the constructor. Until then it is null.
    /// </summary>
    public MapSpan InitialPosition { get; }

    #endregion

    #region Overrides

    /// <summary>
    /// Invoked whenever the binding context of the page changes.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        // During construction the binding context changes before the map exists, so this call
        // returns early. Later changes move the map back to the whole-globe span.
        base.OnBindingContextChanged();
        InitializeMap();
    }

    /// <summary>
    /// Invoked whenever the page is appearing.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // _viewModel is null when the constructor failed before assigning it, so the handler is
        // attached only when it exists. It is attached again each time the page appears.
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged += OnPropertyChanged;
        }
        // Set on every appearance, not once in the constructor.
        IconImageSource = ImageSource.FromFile("login.png");

        // The loading indicator is hidden once the page appears, so the spinner never stays
        // covering the map.
        await HideLoading();
    }

    /// <summary>
    /// The method has no await. It only makes sure the map is showing after a reset.
    /// </summary>
    protected override async void ResetState()
    {
        base.ResetState();

        // Runs the same command the title bar's list button is bound to, which switches from the
        // list back to the map.
        if (!ViewModel.IsMapViewVisible)
            ViewModel.ToggleListViewCommand.Execute(null);
    }

    #endregion

    #region Methods
    /// <summary>
    /// loadingPanel's visibility is bound to the indicator's IsRunning, so stopping the indicator
    /// also hides the panel and its "loading map" label.
    /// </summary>
    async Task HideLoading()
    {
        // A 100 ms fade to transparent runs before the indicator is stopped, so it disappears
        // gradually instead of vanishing.
        await MapLoadingIndicator.FadeTo(0, 100);
        MapLoadingIndicator.IsRunning = false;
        MapLoadingIndicator.IsVisible = false;
    }

    /// <summary>
    /// Initializes the map by moving the map to the initial center and adding claim pins to the map.
    /// </summary>
    void InitializeMap()
    {
        // The base page sets the binding context before InitializeComponent has built the map.
        if (MyMap is null)
            return;

        // The map may have been hidden earlier, so it is made visible before it is moved.
        MyMap.IsVisible = true;
        // Moves to the whole-globe span set in the constructor.
        MyMap.MoveToRegion(InitialPosition);

        // Under the light theme this gives 1 when the current type equals the MapTypeSatellite
        // resource and 0 otherwise. Under other themes lastMapType keeps its value, which starts
        // at 0.
        if (Application.Current?.RequestedTheme == AppTheme.Light)
            lastMapType = MyMap.MapType == (MapType)Application.Current!.Resources[MapTypeSatelliteKey] ? 1 : 0;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// The grow animation starts without being awaited. The handler waits only for the shrink back
    /// to scale 1.0 and then switches the map type, so the type changes after the bounce.
    /// </summary>
    private async void ImageToggleClicked(object sender, EventArgs e)
    {
        (sender as ImageButton).ScaleTo(1.1, 100, Easing.SpringIn);
        // The sender is cast with as, so this handler works only for ImageButton senders. It is
        // wired only to toggleMapTypeButton.
        await (sender as ImageButton).ScaleTo(1.0, 100, Easing.SpringOut);
        ToggleMapType();
    }

    /// <summary>
    /// Toggles the map type between a standard and hybrid view.
    /// </summary>
    void ToggleMapType()
    {
        // 1 - x flips between 0 and 1. For example, 0 becomes 1, which selects Hybrid, and
        // pressing again gives 0, which selects Street.
        lastMapType = 1 - lastMapType;

        MyMap.MapType =
            lastMapType == 0
                ? MapType.Street
                : MapType.Hybrid;

        // The toast text comes from the type just set: Street shows the standard label, and
        // anything else shows the satellite label.
        ToastMessage(
            (MyMap.MapType == MapType.Street
                ? LocalizationConstants.StandardMapType
                : LocalizationConstants.SatelliteMapType).Localize());

        // The icon is chosen by comparing against the MapTypeSatellite resource, not against
        // Hybrid, so the icon follows whatever type that resource holds.
        toggleMapTypeButton.Source =
            MyMap.MapType == (MapType)Application.Current!.Resources[MapTypeSatelliteKey]
                ? "standard_map_view.png"
                : "satellite_view.png";   
    }

    /// <summary>
    /// An async void method cannot return its exceptions to a caller, so failures from building or
    /// showing the toast are caught here. This way they cannot disturb the map type switch.
    /// </summary>
    async void ToastMessage(string message)
    {
        try
        {
            var toast = Toast.Make(message, ToastDuration.Short);
            await toast.Show();
        }
        catch (Exception e)
        {
            // If this failed, it's fine.
        }
    }

    /// <summary>
    /// The claim panel has two downward swipe recognizers. This one calls the view model directly,
    /// and the other runs ClaimPanelCloseCommand through its binding.
    /// </summary>
    void SwipeGestureRecognizer_OnSwiped(object sender, SwipedEventArgs e)
    {
        _viewModel.CloseClaimPanel();
    }

    /// <summary>
    /// Only two property names cause work here. Snackbar changes replay the fade, and
    /// IsMapViewVisible changes swap the two main views.
    /// </summary>
    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.Snackbar))
        {
            ShowSnackbar();
        }
        
        // A separate if, not else-if. A single notification matches at most one of the two names
        // anyway.
        if (e.PropertyName == nameof(_viewModel.IsMapViewVisible))
        {
            ShowMapOrList();
        }
    }

    /// <summary>
    /// Sets IsVisible directly on both views, which also have IsVisible bindings in CreateContent.
    /// The map is bound to IsMapViewVisible, and the list to IsListViewVisible.
    /// </summary>
    private void ShowMapOrList()
    {
        // In each branch the outgoing view is hidden before the incoming view is shown.
        if (_viewModel.IsMapViewVisible)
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

    /// <summary>
    /// Fades the snackbar in again so a new status catches the eye.
    /// </summary>
    private void ShowSnackbar()
    {
        // Opacity is reset to 0 first, so the fade always starts from fully transparent, even if
        // the snackbar is already showing.
        snackBarView.Opacity = 0;
        // The 250 ms fade is not awaited, so the property-change handler returns at once.
        snackBarView.FadeToAsync(1, 250);
    }

    /// <summary>
    /// Unlike GetResource, this never throws for a missing key. It returns null when neither the
    /// page nor the application has the key, or when there is no current application.
    /// </summary>
    object FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        // The nullable result is compared with true, so a null Application.Current counts as "not
        // found".
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    /// <summary>
    /// The ListView's DataTemplate calls this factory, so each list cell gets its own controls, all
    /// bound to properties of a Claim item.
    /// </summary>
    Element LoadDataTemplate()
    {
        // Sets the text colour to white on every label, because the cell background below is
        // greyishBrown.
        var insuredName = new Label() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)), TextColor = Colors.White, VerticalTextAlignment = TextAlignment.Start };
        // "{0}" leaves the insured name unchanged as text.
        insuredName.SetBinding(Label.TextProperty, new Binding(nameof(Claim.InsuredName), stringFormat: "{0}"));

        // A fixed caption with no binding or translation, sitting above the loss date in the right
        // column.
        var dateOfLossCaption = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), Text = "Date of Loss", TextColor = Colors.White, VerticalTextAlignment = TextAlignment.Start };

        var claimNo = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        // Prefixes the number. For example, a ClaimNo of 123 displays as "Claim #123".
        claimNo.SetBinding(Label.TextProperty, new Binding(nameof(Claim.ClaimNo), stringFormat: "Claim #{0}"));

        var lossDate = new Label() { Padding = new Thickness(0), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        // Formats the date as a three-letter month, a two-digit day and a four-digit year.
        lossDate.SetBinding(Label.TextProperty, new Binding(nameof(Claim.LossDate), stringFormat: "{0:MMM dd, yyyy}"));

        var streetAddress = new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        streetAddress.SetBinding(Label.TextProperty, new Binding(nameof(Claim.FormattedStreetAddress)));

        var cityZipLocation = new Label() { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Colors.White, VerticalOptions = LayoutOptions.Start };
        cityZipLocation.SetBinding(Label.TextProperty, new Binding(nameof(Claim.FormattedCityZipLocation)));

        // Stacks the street line above the city and zip line so they fill the third row together.
        var address = new StackLayout() { Padding = new Thickness(0), Orientation = StackOrientation.Vertical, Children = { streetAddress, cityZipLocation } };

        // Two columns: the left one takes the remaining width and the right one is fixed at 100.
        // Three auto-height rows follow. The background falls back to the default if greyishBrown
        // is not found.
        var grid = new Grid
        {
            Margin = new Thickness(10, 5),
            Padding = new Thickness(5),
            BackgroundColor = FindStaticResource("greyishBrown") as Color,

            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() { Width = GridLength.Star },
                new ColumnDefinition() { Width = new GridLength(100) }
            },

            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto }
            }
        };

        // Grid.Add takes the column before the row. Insured name, claim number and address go down
        // column 0, and the caption and loss date go in column 1.
        grid.Add(insuredName, 0, 0);
        grid.Add(dateOfLossCaption, 1, 0);
        grid.Add(claimNo, 0, 1);
        grid.Add(lossDate, 1, 1);
        // The loss date spans rows 1 and 2, so it fills the right column beside the claim number
        // and the address.
        Grid.SetRowSpan(lossDate, 2);
        grid.Add(address, 0, 2);

        // The grid is wrapped in a ViewCell because ListView item templates must produce cells.
        return new ViewCell() { View = grid };
    }

    #endregion

    #region Layout

    /// <summary>
    /// The builder methods assign these controls. Other methods use them afterwards, so they stay
    /// null until InitializeComponent has run.
    /// </summary>
    ImageButton accountButton;
    Microsoft.Maui.Controls.SearchBar SearchBar;
    Label snackBar;
    Map MyMap;
    ActivityIndicator MapLoadingIndicator;
    ListView ListViewClaims;
    ImageButton toggleMapTypeButton;
    ScrollView LegendContents;
    StackLayout Legend;
    ImageButton toggleLegendButton;
    StackLayout OverlayView;
    ContentView snackBarView;
    View ToggledMapView;
    View ToggledListView;

    /// <summary>
    /// Builds the page resources, the title view and the content of the page.
    /// </summary>
    void InitializeComponent()
    {
        var legendLabelStyle = new Style(typeof(Label));
        legendLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
        legendLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
        legendLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
        Resources = new ResourceDictionary { { "legendLabel", legendLabelStyle } };

        Shell.SetTitleView(this, CreateTitleView());
        Content = CreateContent();
    }

    /// <summary>
    /// Builds a three-column bar: the account button is on the left, the offline and list buttons
    /// are on the right, and a title area spans all three columns behind them.
    /// </summary>
    View CreateTitleView()
    {
        // The label ignores input, so taps fall through to the title area's tap recognizer.
        var titleLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            VerticalOptions = LayoutOptions.Center
        };
        titleLabel.SetValue(VisualElement.StyleProperty, GetResource("PageTitle"));
        SetTranslatedValue(titleLabel, Label.TextProperty, "MapPageTitle");

        // The title area spans all three columns. It is the first child, so the buttons added
        // after it are drawn on top and receive their own taps.
        var titleArea = new Grid { titleLabel };
        Grid.SetColumnSpan(titleArea, 3);
        titleArea.GestureRecognizers.Add(CreateInactiveAreaTap());

        // Stored in a field. Its command binds to MyAccountPageCommand on the page's binding
        // context.
        accountButton = new ImageButton
        {
            AutomationId = "map_btn_open_account_screen",
            BackgroundColor = Colors.Transparent,
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Start,
            Source = ImageSource.FromFile("about"),
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 30
        };
        accountButton.SetBinding(ImageButton.CommandProperty, nameof(MapViewModel.MyAccountPageCommand));
        Grid.SetColumn(accountButton, 0);

        // Its command binds to ShowTneOffLineCommand. It sits at the right end of the actions
        // stack, beside the list button.
        var offlineButton = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.End,
            Source = ImageSource.FromFile("tneoffline"),
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 30
        };
        offlineButton.SetBinding(ImageButton.CommandProperty, nameof(MapViewModel.ShowTneOffLineCommand));

        // Its text comes from ListToolbarItemText, and its command toggles between the map and the
        // list.
        var listButton = new Button
        {
            AutomationId = "map_btn_list",
            FontSize = 18,
            FontAutoScalingEnabled = false,
            BackgroundColor = Colors.Transparent,
            TextColor = Colors.White,
            WidthRequest = 70
        };
        listButton.SetBinding(Button.CommandProperty, nameof(MapViewModel.ToggleListViewCommand));
        listButton.SetBinding(Button.TextProperty, nameof(MapViewModel.ListToolbarItemText));

        // Groups the two right-hand buttons so they share the third, auto-width column.
        var actions = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Children = { offlineButton, listButton }
        };
        Grid.SetColumn(actions, 2);

        // The outer column widths are Auto and the middle one is Star, so the middle column takes
        // whatever width the buttons leave.
        return new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
            Children = { titleArea, accountButton, actions }
        };
    }

    /// <summary>
    /// Builds the main grid (search, snackbar, map or list, hint) and lays the overlays over it in
    /// an AbsoluteLayout. Children added later are drawn on top of earlier ones.
    /// </summary>
    View CreateContent()
    {
        // Search bar and refresh button
        SearchBar = new Microsoft.Maui.Controls.SearchBar
        {
            IsSpellCheckEnabled = false,
            IsTextPredictionEnabled = false,
            TextColor = Colors.White
        };
        // An iOS-specific attached property that sets the native search bar style.
        SearchBar.SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.SearchBar.SearchBarStyleProperty,
            Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.UISearchBarStyle.Prominent);
        SearchBar.SetValue(VisualElement.BackgroundColorProperty, GetResource("greyishBrown"));
        SearchBar.FontSize = Device.GetNamedSize(NamedSize.Default, SearchBar);
        SetTranslatedValue(SearchBar, Microsoft.Maui.Controls.SearchBar.PlaceholderProperty, "SearchClaim");
        // The button press raises this event and also runs SearchClaimsByIdCommand, with
        // SearchInput as the command parameter.
        SearchBar.SearchButtonPressed += SearchButtonPressed;
        SearchBar.SetBinding(Microsoft.Maui.Controls.SearchBar.SearchCommandProperty, nameof(MapViewModel.SearchClaimsByIdCommand));
        SearchBar.SetBinding(Microsoft.Maui.Controls.SearchBar.SearchCommandParameterProperty, nameof(MapViewModel.SearchInput));
        SearchBar.TextChanged += SearchTextChanged;
        // Text is bound to SearchInput, so the same value feeds the search command's parameter.
        SearchBar.SetBinding(Microsoft.Maui.Controls.SearchBar.TextProperty, nameof(MapViewModel.SearchInput));
        Grid.SetColumn(SearchBar, 0);

        var refreshButton = new ImageButton
        {
            Margin = new Thickness(10, 0),
            Padding = new Thickness(5),
            BackgroundColor = Colors.Transparent,
            HeightRequest = 34,
            Source = ImageSource.FromFile("refreshwhite.png"),
            WidthRequest = 34
        };
        refreshButton.SetBinding(ImageButton.CommandProperty, nameof(MapViewModel.RefreshClaimsCommand));
        Grid.SetColumn(refreshButton, 1);

        // The search bar takes all the width the 34-unit refresh button in the auto column does
        // not use.
        var searchGrid = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(5, 0, 5, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 0,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { SearchBar, refreshButton }
        };
        searchGrid.SetValue(VisualElement.BackgroundColorProperty, GetResource("greyishBrown"));
        Grid.SetRow(searchGrid, 0);

        // Snackbar
        snackBar = new Label
        {
            FontSize = 14,
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center
        };
        // Input transparency, text and background colour all derive from the single Snackbar
        // property, each through its own converter resource. GetResource throws if a converter key
        // is missing.
        snackBar.SetBinding(VisualElement.InputTransparentProperty, CreateSnackbarBinding("ClaimsToSnackbarIgnoreSelectionConverter"));
        snackBar.SetBinding(Label.TextProperty, CreateSnackbarBinding("ClaimsToSnackbarTextConverter"));

        // Tapping the snackbar refreshes the claims, unless the converter has made the snackbar
        // input-transparent.
        var refreshTap = new TapGestureRecognizer();
        refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MapViewModel.RefreshClaimsCommand));

        // Stored in a field because ShowSnackbar animates its opacity.
        snackBarView = new ContentView
        {
            Padding = new Thickness(10, 0, 0, 0),
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.Fill,
            Content = snackBar
        };
        // Both the label and its container get the same input-transparency converter, so they
        // ignore taps together.
        snackBarView.SetBinding(VisualElement.BackgroundColorProperty, CreateSnackbarBinding("ClaimsToSnackbarColorConverter"));
        snackBarView.SetBinding(VisualElement.InputTransparentProperty, CreateSnackbarBinding("ClaimsToSnackbarIgnoreSelectionConverter"));
        snackBarView.GestureRecognizers.Add(refreshTap);
        Grid.SetRow(snackBarView, 1);

        // Map and loading indicator
        MyMap = new Map
        {
            AutomationId = "map_tap_close_claim_panel",
            MapType = MapType.Street
        };
        // Whether the user's location is drawn follows ShowUserLocationOnMap.
        MyMap.SetBinding(Map.IsShowingUserProperty, nameof(MapViewModel.ShowUserLocationOnMap));
        MyMap.MapClicked += MyMap_MapClicked;

        // Starts stopped, so the loading panel bound to it below starts hidden.
        MapLoadingIndicator = new ActivityIndicator
        {
            IsRunning = false,
            Color = Colors.White
        };

        var loadingLabel = new Label
        {
            TextColor = Colors.White,
            FontSize = 16
        };
        // SetTranslatedValue writes the translated text once, when the label is created.
        SetTranslatedValue(loadingLabel, Label.TextProperty, "LoadingMap");

        // The background is 50 percent transparent black (alpha 128 of 255), laid over the map.
        var loadingPanel = new VerticalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Background = new SolidColorBrush(Color.FromRgba(0, 0, 0, 128)),
            Padding = new Thickness(10),
            Children = { MapLoadingIndicator, loadingLabel }
        };
        // The binding's source is the indicator itself, not the view model.
        loadingPanel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ActivityIndicator.IsRunning), source: MapLoadingIndicator));

        // Both children share one grid cell, so the loading panel is centred over the map.
        var mapArea = new Grid { MyMap, loadingPanel };
        // Stored so ShowMapOrList can show or hide the map area directly.
        ToggledMapView = mapArea;
        // The map area sits in the Star row, so it takes the height left over by the three Auto
        // rows.
        mapArea.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsMapViewVisible));
        Grid.SetRow(mapArea, 2);

        // Hint bar
        var hintLabel = new Label
        {
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Center,
            InputTransparent = true,
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center
        };
        // A hint about tapping pins, shown only with the map.
        SetTranslatedValue(hintLabel, Label.TextProperty, "TapOnAPinToSelect");

        // Ignores input, so taps pass through to whatever lies beneath it.
        var hintView = new ContentView
        {
            Margin = new Thickness(0),
            Padding = new Thickness(10, 0, 0, 0),
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.Fill,
            InputTransparent = true,
            Content = hintLabel
        };
        // Sets the hint strip's background to greyishBrown, so the white hint text stays readable.
        hintView.SetValue(VisualElement.BackgroundColorProperty, GetResource("greyishBrown"));
        // The hint row shows only while the map is visible.
        hintView.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsMapViewVisible));
        Grid.SetRow(hintView, 3);

        // Claims list
        var headerLabel = new Label
        {
            Padding = new Thickness(10, 10, 0, 2),
            Text = "Claims"
        };
        // The header sizes its font at runtime from the default named size.
        headerLabel.FontSize = Device.GetNamedSize(NamedSize.Default, headerLabel);
        headerLabel.SetValue(Label.TextColorProperty, GetResource("greyishBrown"));

        // The header is wrapped in a grid so it can carry the inactive-area tap recognizer.
        var header = new Grid { headerLabel };
        header.GestureRecognizers.Add(CreateInactiveAreaTap());

        // Uneven rows let each cell take the height of its three-row template. The footer is a
        // 40-unit transparent spacer at the end of the list.
        ListViewClaims = new ListView
        {
            BackgroundColor = Colors.White,
            HasUnevenRows = true,
            Header = header,
            Footer = new StackLayout
            {
                HeightRequest = 40,
                BackgroundColor = Colors.Transparent
            },
            ItemTemplate = new DataTemplate(LoadDataTemplate)
        };
        // Stored so ShowMapOrList can toggle the list directly, alongside its IsListViewVisible
        // binding.
        ToggledListView = ListViewClaims;
        ListViewClaims.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsListViewVisible));
        // Two-way binding, so a row the user picks is written back to SelectedListItem.
        ListViewClaims.SetBinding(ListView.SelectedItemProperty, nameof(MapViewModel.SelectedListItem), BindingMode.TwoWay);
        Grid.SetRow(ListViewClaims, 2);
        // The list spans rows 2 and 3, so it also covers the hint row, which is hidden while the
        // list shows.
        Grid.SetRowSpan(ListViewClaims, 2);

        // Row order: 0 is search, 1 is snackbar, 2 is map or list (Star), and 3 is the hint.
        var mainGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 0,
            Children = { searchGrid, snackBarView, mapArea, hintView, ListViewClaims }
        };
        // With all flags proportional, x and y of 1 and a width and height of 1 (100 percent) make
        // the grid fill the whole layout.
        AbsoluteLayout.SetLayoutBounds(mainGrid, new Rect(1, 1, 1, 1));
        // Makes every value in the bounds proportional, so the grid fills the layout at any screen
        // size.
        AbsoluteLayout.SetLayoutFlags(mainGrid, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

        // Map type toggle
        toggleMapTypeButton = new ImageButton
        {
            AutomationId = "map_btn_toggle_map_type",
            Source = ImageSource.FromFile("satellite_view.png"),
            TranslationX = -5,
            TranslationY = -88
        };
        // Only this button uses ImageToggleClicked, which relies on the sender being an
        // ImageButton.
        toggleMapTypeButton.Clicked += ImageToggleClicked;
        toggleMapTypeButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsMapViewVisible));
        // Proportional position (1, 1) with a fixed 40 by 40 size puts the button in the
        // bottom-right corner. The translation then lifts it 88 units and moves it 5 units left.
        AbsoluteLayout.SetLayoutBounds(toggleMapTypeButton, new Rect(1, 1, 40, 40));
        AbsoluteLayout.SetLayoutFlags(toggleMapTypeButton, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional);

        // Legend contents
        var legendItems = new StackLayout
        {
            Padding = new Thickness(10),
            HorizontalOptions = LayoutOptions.Fill,
            Orientation = StackOrientation.Horizontal,
            Spacing = 5
        };
        // Thin boxes at each end and zero-width boxes between items add spacing through the
        // stack's 5-unit Spacing.
        legendItems.Add(new BoxView { HorizontalOptions = LayoutOptions.Start, WidthRequest = 2 });
        // Each call adds two children, an image and a label. Six calls give six legend entries.
        AddLegendItem(legendItems, NewClaimLegendIcon, "NewClaimLegendLabel");
        legendItems.Add(new BoxView { WidthRequest = 0 });
        AddLegendItem(legendItems, ContactedClaimLegendIcon, "ContactedClaimLegendLabel");
        legendItems.Add(new BoxView { WidthRequest = 0 });
        AddLegendItem(legendItems, InspectedClaimLegendIcon, "InspectedClaimLegendLabel");
        legendItems.Add(new BoxView { WidthRequest = 0 });
        AddLegendItem(legendItems, ReassignedClaimLegendIcon, "ReassignedClaimLegendLabel");
        legendItems.Add(new BoxView { WidthRequest = 0 });
        AddLegendItem(legendItems, SubmittedClaimLegendIcon, "SubmittedClaimLegendLabel");
        legendItems.Add(new BoxView { WidthRequest = 0 });
        AddLegendItem(legendItems, RejectedClaimLegendIcon, "RejectedClaimLegendLabel");
        // The trailing box leaves 30 units of right margin after the last entry.
        legendItems.Add(new BoxView
        {
            Margin = new Thickness(0, 0, 30, 0),
            HorizontalOptions = LayoutOptions.End,
            WidthRequest = 2
        });

        // Starts at opacity 0. Its visibility binding only decides whether it exists on screen, so
        // the strip stays unseen until its opacity is raised.
        LegendContents = new ScrollView
        {
            HorizontalOptions = LayoutOptions.Fill,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
            Opacity = 0,
            Orientation = ScrollOrientation.Horizontal,
            TranslationX = 0,
            TranslationY = -60,
            Content = legendItems
        };
        // Gives the legend strip the same greyishBrown background as the other bars.
        LegendContents.SetValue(VisualElement.BackgroundColorProperty, GetResource("greyishBrown"));
        LegendContents.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsMapViewVisible));
        // Full width and 40 units tall at the bottom edge, lifted 60 units by its translation.
        AbsoluteLayout.SetLayoutBounds(LegendContents, new Rect(0, 1, 1, 40));
        AbsoluteLayout.SetLayoutFlags(LegendContents,
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.XProportional |
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional |
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);

        // Legend toggle
        toggleLegendButton = new ImageButton
        {
            AutomationId = "map_btn_toggle_legend_panel",
            CornerRadius = 0,
            HeightRequest = 42,
            Source = ImageSource.FromFile("open_legend_button.png"),
            WidthRequest = 42
        };
        // LegendToggleClicked handles presses of the legend button.
        toggleLegendButton.Clicked += LegendToggleClicked;

        // Shares the 60-unit lift with the legend strip, so the button sits at its left end.
        Legend = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 0,
            TranslationY = -60,
            Children = { toggleLegendButton }
        };
        Legend.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsMapViewVisible));
        // With only Y proportional, the 40 by 40 box sits at x 0 on the bottom edge.
        AbsoluteLayout.SetLayoutBounds(Legend, new Rect(0, 1, 40, 40));
        AbsoluteLayout.SetLayoutFlags(Legend, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional);

        // Permission overlay
        var permissionImage = new Image
        {
            Margin = new Thickness(0, 100, 0, 0),
            HeightRequest = 300,
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("filltwo.png"),
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 300
        };

        // The margins place the text under the 300 by 300 image and keep it 32 units from each
        // side.
        var permissionLabel = new Label
        {
            Margin = new Thickness(32, 52, 32, 0),
            FontSize = 18,
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Colors.White,
            VerticalTextAlignment = TextAlignment.Center
        };
        // Translated once at creation, like the other labels built in code.
        SetTranslatedValue(permissionLabel, Label.TextProperty, "PermissionRequiredLabel");

        // The text is a fixed English string, unlike the translated labels around it.
        var settingsButton = new Button
        {
            Margin = new Thickness(30, 25),
            AutomationId = "map_btn_open_external_app_settings",
            CornerRadius = 20,
            FontSize = 16,
            HeightRequest = 50,
            Text = "GO TO SETTINGS",
            VerticalOptions = LayoutOptions.End
        };
        // Sets the button's background to alvonexgrey4. GetResource throws if this key is missing
        // from both resource dictionaries.
        settingsButton.SetValue(VisualElement.BackgroundColorProperty, GetResource("alvonexgrey4"));
        settingsButton.SetBinding(Button.CommandProperty, nameof(MapViewModel.OpenSettingsCommand));
        settingsButton.SetValue(Button.TextColorProperty, GetResource("greyishBrown"));

        // Stacks the image, message and button with no gaps, forming the permission overlay.
        OverlayView = new StackLayout
        {
            Spacing = 0,
            Children = { permissionImage, permissionLabel, settingsButton }
        };
        OverlayView.SetValue(VisualElement.BackgroundColorProperty, GetResource("greyishBrown"));
        // The permission overlay shows whenever OverlayVisible is true.
        OverlayView.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.OverlayVisible));
        // Fills the whole layout and is added after the map controls, so it covers them.
        AbsoluteLayout.SetLayoutBounds(OverlayView, new Rect(1, 1, 1, 1));
        AbsoluteLayout.SetLayoutFlags(OverlayView, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

        // Claim summary panel
        var closeSwipe = new SwipeGestureRecognizer
        {
            AutomationId = "map_swipe_close_claim_panel",
            Direction = SwipeDirection.Down
        };
        // The command path for closing the panel on a downward swipe.
        closeSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, nameof(MapViewModel.ClaimPanelCloseCommand));

        // Carries the Swiped handler for the same direction.
        var swipeDown = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
        swipeDown.Swiped += SwipeGestureRecognizer_OnSwiped;

        // Spans the full width, with its height set by its own content.
        var claimSummaryPanel = new ClaimSummaryPanel
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End
        };
        // IsPanelOpen and IsVisible follow the same property, so a closed panel is also hidden.
        claimSummaryPanel.SetBinding(ClaimSummaryPanel.IsPanelOpenProperty, nameof(MapViewModel.IsClaimPanelOpen));
        claimSummaryPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(MapViewModel.IsClaimPanelOpen));
        // Both swipe recognizers are attached, so one downward swipe reaches both.
        claimSummaryPanel.GestureRecognizers.Add(closeSwipe);
        claimSummaryPanel.GestureRecognizers.Add(swipeDown);
        // Sits at the bottom edge at full width, with an automatic height.
        AbsoluteLayout.SetLayoutBounds(claimSummaryPanel, new Rect(0, 1, 1, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutFlags(claimSummaryPanel,
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.XProportional |
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional |
            Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);

        // Ignores the safe area, so the content extends under system bars. The claim panel is the
        // last child, so it is drawn above the permission overlay.
        return new AbsoluteLayout
        {
            IgnoreSafeArea = true,
            Children = { mainGrid, toggleMapTypeButton, LegendContents, Legend, OverlayView, claimSummaryPanel }
        };
    }

    /// <summary>
    /// Appends an image followed by its styled, translated label.
    /// </summary>
    void AddLegendItem(StackLayout layout, string icon, string labelKey)
    {
        // The legend icons use FFImageLoading's cached image control.
        var image = new FFImageLoading.Maui.CachedImage();
        // The converter turns the file name string into an image source.
        image.SetValue(FFImageLoading.Maui.CachedImage.SourceProperty,
            new ImageSourceConverter().ConvertFromInvariantString(icon));
        layout.Add(image);

        var label = new Label();
        // legendLabel lives in the page resources that InitializeComponent sets, so those
        // resources must exist before this runs.
        label.SetValue(VisualElement.StyleProperty, GetResource("legendLabel"));
        SetTranslatedValue(label, Label.TextProperty, labelKey);
        layout.Add(label);
    }

    /// <summary>
    /// Creates a new recognizer on each call. The title area and the list header each get their
    /// own, and both call InactiveArea_Tapped.
    /// </summary>
    TapGestureRecognizer CreateInactiveAreaTap()
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += InactiveArea_Tapped;
        return tap;
    }

    /// <summary>
    /// Every snackbar binding reads Snackbar and differs only in the converter it looks up.
    /// </summary>
    Binding CreateSnackbarBinding(string converterKey) =>
        new Binding(nameof(MapViewModel.Snackbar), converter: (IValueConverter)GetResource(converterKey));

    /// <summary>
    /// Looks in the page resources first, then uses the application dictionary's indexer, which
    /// throws a KeyNotFoundException for a missing key.
    /// </summary>
    object GetResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];

    /// <summary>
    /// Runs the translation markup extension in code, outside XAML.
    /// </summary>
    static void SetTranslatedValue(BindableObject target, BindableProperty property, string key)
    {
        // The resource key goes into the extension's Text property.
        var extension = new TranslateExtension { Text = key };
        // ProvideValue is called without a service provider, and whatever it returns is written to
        // the property as a plain value.
        target.SetValue(property, extension.ProvideValue(null!));
    }

    #endregion
}
