/*
 * Shows a claim's photo gallery on a page built entirely in code. InitializeComponent creates the
 * styles, cell templates and layout, whose bindings resolve against the gallery view model read
 * from BindingContext. Navigation passes a Guid query value that is forwarded to the view model's
 * Prepare. Normally a ListView shows the rows, and a long press offers deletion. While
 * IsReordering is true, a CollectionView over the same MediaAssetList replaces the ListView, with
 * drag reordering and a move-to-top/bottom sheet.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Components;
using Lightning.MAUI.UI.CustomControls;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.UI.Infrastructure;
using Lightning.MAUI.UI.Views.Gallery;
using Microsoft.Maui.Controls.Internals;
using iOSSpecific = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using GalleryViewModel = Lightning.MAUI.Core.ViewModels.Gallery.ClaimGalleryPageViewModel;
using Lightning.MAUI.Core.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lightning.MAUI.UI.Pages.Gallery;

[XamlCompilation(XamlCompilationOptions.Compile)]
[QueryProperty(nameof(Guid), "Guid")]
public partial class ClaimGalleryPage : BaseClaimDetailsPage
{
    private ClaimGalleryPageViewModel _viewModel;
    private readonly IDialogService _dialogService;

    protected override ClaimHeaderConfiguration ClaimPageType => ClaimHeaderConfiguration.ClaimGallery;

    public Guid Guid
    {
        set
        {
            // Navigation applies the query value after the constructor has run, so _viewModel is
            // already assigned here.
            _viewModel.Prepare(value);
        }
    }

    private ClaimGalleryMediaAssetModel _currentMediaAsset;

    private ClaimGalleryPage ClaimDetailsPage;
    private ExtendedPicker GalleryFilterPicker;
    private ListView listView;
    private View filterContainer;

    public ClaimGalleryPage()
    {
        IsAnimated = false;
        InitializeComponent();
        _dialogService = ServiceProvider.GetService<IDialogService>();
        // InitializeComponent does not set BindingContext, so this reads whatever context is
        // already present; a context of any other type throws InvalidCastException.
        _viewModel = (ClaimGalleryPageViewModel)BindingContext;
    }

    private CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> _reorderContextCommand;
    /// <summary>
    /// Created lazily once; reordering cells bind to this page property, not to the view model.
    /// </summary>
    public CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> ReorderContextCommand => _reorderContextCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel>(OpenReorderContextMenu);

    private CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> _longPressedCommand;
    public CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> LongPressedCommand => _longPressedCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel>(LongPressed);

    private async void LongPressed(ClaimGalleryMediaAssetModel assetModel)
    {
        // A long press does nothing when there is no view model or the claim is not editable.
        if (_viewModel == default || !_viewModel.IsEditable) return;
        // Kept in a field so the sheet's callback deletes the asset that was pressed.
        _currentMediaAsset = assetModel;
        await _dialogService.ShowActionSheet(AppResources.SelectAction,
            String.Format(AppResources.WhatDoYouWantToDoWith, assetModel.MediaAsset.Name),
            AppResources.Cancel, AppResources.Delete, (buttonName) =>
            {
                if (buttonName == AppResources.Delete)
                {
                    _viewModel.DeleteCommand.ExecuteAsync(_currentMediaAsset).ConfigureAwait(false);
                }
            });
    }

    private async void OpenReorderContextMenu(ClaimGalleryMediaAssetModel assetModel)
    {
        if (assetModel == null) return;

        // Pasar las opciones directamente a ShowActionSheet
        string[] options = { AppResources.ClaimGalleryMoveToTop, AppResources.ClaimGalleryMoveToBottom, AppResources.Cancel };
        await _dialogService.ShowActionSheet(AppResources.ClaimGalleryReorganizeTitle, null, null, null, buttonName =>
        {
            var currentIndex = -1;
            var newIndex = -1;
            // The index is read from listView because it binds to the same MediaAssetList as the
            // reordering view; if ItemsSource is another type, currentIndex stays -1.
            if (listView.ItemsSource is ObservableListCollection<ClaimGalleryMediaAssetModel> observableCollection)
                currentIndex = observableCollection.IndexOf(assetModel);
            if (buttonName == AppResources.ClaimGalleryMoveToTop)
                newIndex = 0;
            else if (buttonName == AppResources.ClaimGalleryMoveToBottom)
                newIndex = ((ObservableListCollection<ClaimGalleryMediaAssetModel>)listView.ItemsSource).Count() - 1;

            // Cancel leaves newIndex at -1, and a move to the position the item already holds is
            // skipped; with 5 items, moving index 2 to the bottom calls ChangeOrdinal(2, 4).
            if (newIndex >= 0 && newIndex != currentIndex)
            {
                if (listView.ItemsSource is IOrderable orderable)
                    orderable.ChangeOrdinal(currentIndex, newIndex);
            }
        }, options);
    }

    protected override void Cleanup()
    {
        base.Cleanup();
        if (GalleryFilterPicker.IsFocused)
            GalleryFilterPicker.Unfocus();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // A rejected claim swaps the header to its rejected-report variant; other statuses keep
        // the base configuration.
        if (_viewModel?.ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected)
        {
            HeaderView.Configuration = ClaimHeaderConfiguration.ClaimGalleryRejectedReport;
        }
    }

    private void ReorderableItemsView_ReorderCompleted(object sender, EventArgs e)
    {
        // After a drag, each item's Order is rewritten to its new position, so three items end as
        // 0, 1, 2.
        _viewModel.MediaAssetList.ForEach((x, i) => x.Order = i);
    }

    /// <summary>
    /// Reads app-level resources; the indexer throws KeyNotFoundException for a missing key.
    /// </summary>
    private static object GetResource(string key) => Application.Current!.Resources[key];

    /// <summary>
    /// The grid has an auto row, a 44-unit filter row and a star content row. The picker has
    /// transparent text and sits over the filter view, so the view shows the selected filter while
    /// taps open the picker. The photos grid is visible only when HasPhotos and covers the empty
    /// state, which shares its row.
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
        noClaimPhotosLabelStyle.Setters.Add(new Setter { Property = Label.TextProperty, Value = new TranslateExtension { Text = "NoClaimPhotosTitle" }.ProvideValue(null!) });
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
        filterContainer = filterGrid;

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

  void ByPhone_OnClicked(object? sender, EventArgs e) {
    filterContainer.IsVisible = true;
  }

  DataTemplate CreateClaimGalleryItemTemplate() {
    return new DataTemplate(() => {
      var cell = new ClaimGalleryViewCell { Height = 90d };
      // Bindings with source this read commands from the page's view model, while "." passes the
      // row's own asset as the parameter.
      cell.SetBinding(ClaimGalleryViewCell.HasContextMenuProperty, new Binding("BindingContext.HasContextMenu", source: this));
      cell.SetBinding(ClaimGalleryViewCell.TappedCommandProperty, new Binding("BindingContext.OpenImageDetailsCommand", source: this));
      cell.SetBinding(ClaimGalleryViewCell.TappedCommandParameterProperty, new Binding("."));
      cell.SetBinding(ClaimGalleryViewCell.DeleteCommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
      cell.SetBinding(ClaimGalleryViewCell.DeleteCommandParameterProperty, new Binding("."));
      return cell;
    });
  }

    /// <summary>
    /// One row of the gallery list, built by the gallery item template.
    /// </summary>
    private object CreateRegularMediaAssetCell() => CreateClaimGalleryItemTemplate().CreateContent();

    /// <summary>
    /// One row while reordering; its button opens the move-to-top/bottom sheet of this page.
    /// </summary>
    private object CreateReorderingMediaAssetCell()
    {
        var cell = new ClaimGalleryReorderingViewCell();
        cell.SetBinding(ClaimGalleryReorderingViewCell.ReorderContextCommandProperty, new Binding(nameof(ReorderContextCommand), source: this));
        cell.SetBinding(ClaimGalleryReorderingViewCell.ReorderContextCommandParameterProperty, new Binding("."));
        return cell;
    }

    /// <summary>
    /// A header row: the asset's name as a section title.
    /// </summary>
    private object CreateHeaderMediaAssetCell()
    {
        var label = new Label { FontSize = 17, FontAttributes = FontAttributes.Bold, Padding = new Thickness(15, 10), TextColor = (Color)GetResource("greyishBrown") };
        label.SetBinding(Label.TextProperty, "MediaAsset.Name");
        // ListView templates must produce Cells, so the label is wrapped in a ViewCell.
        return new ViewCell { View = label };
    }
}
