using CommunityToolkit.Mvvm.Messaging;
using Lightning.MAUI.Core.Messages;
using Lightning.MAUI.UI.CustomControls;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.UI.Infrastructure;
using Lightning.MAUI.UI.Pages.Base;
using Lightning.MAUI.UI.Views.Gallery;
using Microsoft.Maui.Controls.Internals;
using iOSSpecific = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using GalleryViewModel = Lightning.MAUI.Core.ViewModels.Gallery.ClaimGalleryPageViewModel;
using Lightning.MAUI.Core.Infrastructure;

namespace Lightning.MAUI.UI.Pages.Gallery;

[XamlCompilation(XamlCompilationOptions.Compile)]
[QueryProperty(nameof(Guid), nameof(Guid))]
public partial class ClaimGalleryPage : BaseClaimDetailsPage
{
    /// <summary>
    /// Self-reference registered as "ClaimDetailsPage" so bindings can reach the page by name.
    /// </summary>
    private ClaimGalleryPage ClaimDetailsPage;
    private ExtendedPicker GalleryFilterPicker;
    private ListView listView;

	public ClaimGalleryPage()
	{
        IsAnimated = false;
        InitializeComponent();

        // Messages can arrive off the UI thread, so handling is marshalled through Dispatcher;
        // registration holds this page weakly and never unregisters here.
        WeakReferenceMessenger.Default.Register<NavigationMessage<VehicleOrHomeEstimateModel>>(this, (r,m) => Dispatcher.Dispatch(() => OnNavigationMessageReceived(r, m)));
    }

    private static object GetResource(string key) => Application.Current!.Resources[key];

    /// <summary>
    /// Builds in code what XAML would generate; the names registered in the name scope must match
    /// those later lookups use.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("ClaimDetailsPage", this);
        StyleId ??= "ClaimDetailsPage";
        ClaimDetailsPage = this;

        var resources = new ResourceDictionary();

        var noClaimPhotosImageStyle = new Style(typeof(Image));
        noClaimPhotosImageStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
        noClaimPhotosImageStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 163d });
        noClaimPhotosImageStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 122d });
        noClaimPhotosImageStyle.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("addphoto") });
        resources.Add("NoClaimPhotosImage", noClaimPhotosImageStyle);

        var noClaimPhotosLabelStyle = new Style(typeof(Label));
        noClaimPhotosLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
        noClaimPhotosLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource("greyishBrown") });
        noClaimPhotosLabelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = ((IMarkupExtension)new TranslateExtension { Text = "NoClaimPhotosTitle" }).ProvideValue(null!) });
        noClaimPhotosLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
        resources.Add("NoClaimPhotosLabel", noClaimPhotosLabelStyle);

        var regularMediaAssetCell = new DataTemplate(CreateRegularMediaAssetCell);
        resources.Add("RegularMediaAssetCell", regularMediaAssetCell);

        var reorderingMediaAssetCell = new DataTemplate(CreateReorderingMediaAssetCell);
        resources.Add("ReorderingMediaAssetCell", reorderingMediaAssetCell);

        var headerMediaAssetCell = new DataTemplate(CreateHeaderMediaAssetCell);
        resources.Add("HeaderMediaAssetCell", headerMediaAssetCell);

        var templateSelector = new ClaimGalleryDataTemplateSelector
        {
            RegularMediaAssetTemplate = regularMediaAssetCell,
            HeaderMediaAssetTemplate = headerMediaAssetCell,
        };
        resources.Add("ClaimGalleryDataTemplateSelector", templateSelector);

        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsEnabled = true,
            TextOverride = "",
        });

        Resources = resources;

        var mainGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Fill,
            Padding = new Thickness(0),
            RowSpacing = 0,
        };
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        var filterGrid = new Grid();
        Grid.SetRow(filterGrid, 1);

        var filterView = new ClaimGalleryFilterView();
        filterView.SetBinding(ClaimGalleryFilterView.IconUrlProperty, "SelectedFilter.IconUrl");
        filterView.SetBinding(ClaimGalleryFilterView.TitleProperty, "SelectedFilter.Title");
        filterView.SetBinding(ClaimGalleryFilterView.CanReorderProperty, "CanReorder");
        filterView.SetBinding(ClaimGalleryFilterView.IsReorderingProperty, "IsReordering");
        filterView.SetBinding(ClaimGalleryFilterView.ActionCommandProperty, "ReorderActionCommand");
        filterGrid.Children.Add(filterView);

        GalleryFilterPicker = new ExtendedPicker
        {
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 250,
        };
        nameScope.RegisterName("GalleryFilterPicker", GalleryFilterPicker);
        GalleryFilterPicker.StyleId ??= "GalleryFilterPicker";
        GalleryFilterPicker.SetValue(ExtendedPicker.HasItemTitleProperty, false);
        GalleryFilterPicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsReordering", converter: (IValueConverter)GetResource("InvBoolConverter")));
        GalleryFilterPicker.SetValue(iOSSpecific.Picker.UpdateModeProperty, iOSSpecific.UpdateMode.WhenFinished);
        GalleryFilterPicker.SetBinding(Picker.ItemsSourceProperty, "GalleryFilters");
        GalleryFilterPicker.SetValue(Picker.TextColorProperty, GetResource("Transparent"));
        GalleryFilterPicker.Style = (Style)GetResource("BasePicker");
        GalleryFilterPicker.ItemDisplayBinding = new Binding("Title");
        GalleryFilterPicker.SetBinding(Picker.SelectedItemProperty, "SelectedFilter");
        filterGrid.Children.Add(GalleryFilterPicker);

        filterGrid.Children.Add(new BoxView
        {
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Color = Colors.Transparent,
        });
        mainGrid.Children.Add(filterGrid);

        var emptyStateLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(0, 50, 0, 0),
            Spacing = 32,
        };
        Grid.SetRow(emptyStateLayout, 2);
        emptyStateLayout.Children.Add(new Image { Style = noClaimPhotosImageStyle });
        emptyStateLayout.Children.Add(new Label { Style = noClaimPhotosLabelStyle });
        mainGrid.Children.Add(emptyStateLayout);

        var photosGrid = new Grid();
        Grid.SetRow(photosGrid, 2);
        photosGrid.SetBinding(VisualElement.IsVisibleProperty, "HasPhotos");

        var reorderingView = new CollectionView
        {
            CanReorderItems = true,
            Style = (Style)GetResource("ReportListView"),
            BackgroundColor = Colors.White,
            ItemTemplate = reorderingMediaAssetCell,
        };
        reorderingView.SetBinding(VisualElement.IsVisibleProperty, "IsReordering");
        reorderingView.ReorderCompleted += ReorderableItemsView_ReorderCompleted;
        reorderingView.SetBinding(ItemsView.ItemsSourceProperty, "MediaAssetList");
        photosGrid.Children.Add(reorderingView);

        listView = new ListView(ListViewCachingStrategy.RetainElement)
        {
            BackgroundColor = Colors.White,
            Style = (Style)GetResource("ReportListView"),
            HasUnevenRows = true,
            ItemTemplate = templateSelector,
        };
        nameScope.RegisterName("listView", listView);
        listView.StyleId ??= "listView";
        listView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsReordering", converter: (IValueConverter)GetResource("InvBoolConverter")));
        listView.SetBinding(ListView.SelectedItemProperty, "SelectedFilter");
        listView.SetBinding(ListView.ItemsSourceProperty, "MediaAssetList");
        photosGrid.Children.Add(listView);

        mainGrid.Children.Add(photosGrid);

        Content = new ContentView { Content = mainGrid };
    }
}
