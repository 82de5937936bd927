using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Resources;
using Lightning.MAUI.UI.Components;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lightning.MAUI.UI.Pages.Gallery;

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
            // This relies on _viewModel being set in the constructor, since shell query properties
            // are applied after construction.
            _viewModel.Prepare(value);
        }
    }

    private ClaimGalleryMediaAssetModel _currentMediaAsset;

    public ClaimGalleryPage()
    {
        InitializeComponent();
        _dialogService = ServiceProvider.GetService<IDialogService>();
        // This must come after InitializeComponent, because the view model is taken from the
        // BindingContext that the XAML sets.
        _viewModel = (ClaimGalleryPageViewModel)BindingContext;
    }

    private CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> _reorderContextCommand;
    public CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> ReorderContextCommand => _reorderContextCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel>(OpenReorderContextMenu);

    private CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> _longPressedCommand;
    public CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel> LongPressedCommand => _longPressedCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand<ClaimGalleryMediaAssetModel>(LongPressed);

    private async void LongPressed(ClaimGalleryMediaAssetModel assetModel)
    {
        // Deletion is offered only while the claim is editable.
        if (_viewModel == default || !_viewModel.IsEditable) return;
        _currentMediaAsset = assetModel;
        await _dialogService.ShowActionSheet(AppResources.SelectAction,
            String.Format(AppResources.WhatDoYouWantToDoWith, assetModel.MediaAsset.Name),
            AppResources.Cancel, AppResources.Delete, (buttonName) =>
            {
                if (buttonName == AppResources.Delete)
                {
                    // The callback reads the field rather than the parameter, so it acts on
                    // whichever asset was long-pressed most recently.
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
            if (listView.ItemsSource is ObservableListCollection<ClaimGalleryMediaAssetModel> observableCollection)
                currentIndex = observableCollection.IndexOf(assetModel);
            if (buttonName == AppResources.ClaimGalleryMoveToTop)
                newIndex = 0;
            else if (buttonName == AppResources.ClaimGalleryMoveToBottom)
                newIndex = ((ObservableListCollection<ClaimGalleryMediaAssetModel>)listView.ItemsSource).Count() - 1;

            // newIndex stays -1 for Cancel or a dismissed sheet, so nothing moves; moving an item
            // onto its own position is skipped too.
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
        // The filter picker is unfocused so it does not stay open after the page is cleaned up.
        if (GalleryFilterPicker.IsFocused)
            GalleryFilterPicker.Unfocus();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This is checked on every appearance, so a rejected claim always gets the rejected-report
        // header.
        if (_viewModel?.ClaimsService.SelectedClaimStatus == ClaimStatusId.Rejected)
        {
            HeaderView.Configuration = ClaimHeaderConfiguration.ClaimGalleryRejectedReport;
        }
    }

    private void ReorderableItemsView_ReorderCompleted(object sender, EventArgs e)
    {
        // After a drag, each item's Order is rewritten to match its list position, so three items
        // get 0, 1 and 2.
        _viewModel.MediaAssetList.ForEach((x, i) => x.Order = i);
    }

}
