/*
 * Shared base for report page view models that read their page data and button state from the
 * inspection service and navigate to whatever view that service returns. The constructor takes the
 * form input id, the claim input result id and the complete button settings at creation.
 * ViewAppearing subscribes to node updates and initialises the service for the form input, and
 * NodeInitialised then sets IsInitialized, which derived pages check before saving. Item taps and
 * the complete-or-continue command both ask the service for the next view and turn it into a route
 * name ending in "Page". ViewDisappearing removes the handler that ViewAppearing adds, so the two
 * must stay paired.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public abstract class BaseReportPageViewModel : BasePageViewModel, IReportPageViewModel, IClaimDetailsViewModel 
{
    protected readonly IInspectionService InspectionService;
    protected readonly Guid CurrentFormInputId;
    protected readonly Guid CurrentClaimInputResultId;
    private AsyncRelayCommand _CompleteOrContinueCommand;
    
    /// <summary>
    /// Time of the last accepted item tap; it starts at DateTime's default value, so the first tap
    /// always passes the 700 ms check in OpenSelectedPage.
    /// </summary>
    private DateTime _ItemClickTime;

    protected BaseReportPageViewModel(IInspectionService inspectionService)
    {
        InspectionService = inspectionService;
        ClaimsService = ServiceProvider.GetService<IClaimsService>();
        // A missing claim input result id becomes Guid.Empty, whereas a missing form input id
        // makes .Value on the next line throw InvalidOperationException.
        CurrentClaimInputResultId = inspectionService.CurrentClaimInputResultId.GetValueOrDefault();
        CurrentFormInputId = inspectionService.CurrentFormInputId!.Value;
        CompleteButtonVisible = inspectionService.ViewItem.CompleteButtonVisible;
        CompleteButtonStyle = inspectionService.ViewItem.CompleteButtonStyle;
    }

    public IClaimsService ClaimsService { get; }

    public ReportPageType CurrentPageType => InspectionService.CurrentPageType;

    public override string PageTitle => InspectionService.ViewItem.OptionText;

    public string AreaIconUrl => InspectionService.ViewItem.IconUrl;
    
    public string AreaName => InspectionService.ViewItem.AreaName;

    public string AreaStatus => InspectionService.ViewItem.Status;

    public virtual bool CanComplete => true;

    public string Path => InspectionService.ViewItem.Path;
    
    public string Hint => InspectionService.ViewItem.Hint;

    public bool CompleteButtonVisible { get; private set; }

    public bool IsInitialized { get; private set; }

    public CompleteButtonStyle CompleteButtonStyle { get; private set; }

    public bool HasHint => !string.IsNullOrEmpty(Hint);

    public AsyncRelayCommand CompleteOrContinueCommand => _CompleteOrContinueCommand ??= new AsyncRelayCommand(CompleteOrContinue);

    /// <summary>
    /// Builds a new collection on every read.
    /// </summary>
    public override ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>
    {
        _MenuItemFactory.CaptureTneMenuItem, _MenuItemFactory.GalleryMenuItem, _MenuItemFactory.FieldReportMenuItem,
    };

    public virtual ObservableCollection<MenuItem> ClaimHeaderOptions
    {
        get
        {
            var options = new ObservableCollection<MenuItem>()
            {
                _MenuItemFactory.CallInsuredMenuItem
            };
            // Every page type gets the call-insured option; the photo capture option is added for
            // all types except Property, Liability and ODA.
            if (CurrentPageType is not (ReportPageType.Property or ReportPageType.Liability or ReportPageType.ODA))
            {
                options.Add(_MenuItemFactory.CapturePhotoMenuItem);
            }
            return options;
        }
    }
    
    public string DetailsCommandText => AppResources.TapForClaimDetails;

    private AsyncRelayCommand<ItemViewModel> _ItemTappedCommand;
    public AsyncRelayCommand<ItemViewModel> ItemTappedCommand => _ItemTappedCommand ??= new(async i => {
        await OpenSelectedPage(i.Option);
    });

    public AsyncRelayCommand DetailsCommand => new AsyncRelayCommand(async () =>
    {
       await NavigationService.GoToAsync("ClaimDetailsPage", true, null); 
    });

    public override void ViewAppearing()
    {
        base.ViewAppearing();
        InspectionService.ViewItemUpdatedForNode += InspectionService_ViewItemUpdatedForNode;
        
        // Runs on the dispatcher so the service is initialised for this form input before
        // NodeInitialised sets IsInitialized.
        MauiThreadDispatcher.DispatchAsync(async () =>
        {
            await InspectionService.InitializeForFormInputId(CurrentFormInputId);
            NodeInitialised();
        });
    }

    /// <summary>
    /// Updates for other nodes are ignored; for this node both button settings are replaced and
    /// raised by hand, since their private setters send no change notification.
    /// </summary>
    private void InspectionService_ViewItemUpdatedForNode(object sender, (Guid?, ViewItem) e)
    {
        if (e.Item1 == CurrentFormInputId)
        {
            CompleteButtonVisible = e.Item2.CompleteButtonVisible;
            CompleteButtonStyle = e.Item2.CompleteButtonStyle;
            OnPropertyChanged(nameof(CompleteButtonVisible));
            OnPropertyChanged(nameof(CompleteButtonStyle));
        }
    }

    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        InspectionService.ViewItemUpdatedForNode -= InspectionService_ViewItemUpdatedForNode;
    }

    protected virtual void NodeInitialised()
    {
        IsInitialized = true;
    }
    
    public async Task OpenSelectedPage(OptionItem item)
    {
        // Ignores taps within 700 ms of the last accepted one: a second tap 300 ms after the first
        // returns without calling SelectItem and does not reset the timer.
        if (DateTime.Now.Subtract(_ItemClickTime).TotalMilliseconds < 700)
        {
            return;
        }
        _ItemClickTime = DateTime.Now;

        var response = await InspectionService.SelectItem(item);
        switch (response)
        {
            case InspectionView.Gallery:
                await NavigationService.GoToAsync("ClaimGalleryPage", true, new Dictionary<string, object>()
                {
                    { "Guid", InspectionService.CurrentClaimAssetCategoryId! }
                });
                break;
            case InspectionView.Undefined:
                break;
            default:
                // Any other view becomes a route by adding "Page", so a view value named Area
                // would go to "AreaPage".
                var page = $"{response}Page";
                await NavigationService.GoToAsync(page, true);
                break;
        }
    }

    protected virtual async Task CompleteOrContinue()
    {
        var nextStep = await InspectionService.CompleteContinueButtonPressed();
        // With no next view, the page goes back by the number of pages the service reports instead
        // of going forward.
        if(nextStep!=null)
        { 
            switch (nextStep)
            {
                case InspectionView.Gallery:
                    await NavigationService.GoToAsync("ClaimGalleryPage", true, new Dictionary<string, object>()
                    {
                        { "Guid", InspectionService.CurrentClaimAssetCategoryId! }
                    });
                    break;
                default:
                    var page = $"{nextStep}Page";
                    await NavigationService.GoToAsync(page);
                    break;
            }
        }
        else
        {
            var numberOfPagesToGoBack = InspectionService.NumberOfPagesToGoBack();
            await NavigationService.GoBackAsync(numberOfPagesToGoBack);
        }
    }
}
