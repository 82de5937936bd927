/*
 * Base view model for claim detail pages, tying the page lifecycle to the shared claims service.
 * The constructor resolves IClaimsService from ServiceProvider, and the setter calls the
 * OnClaimServiceSet hook when the value changes. Initialize uses the user's role to set CanEmail.
 * While the page is visible, it listens for SelectedClaimUpdated, and on appearing it works out
 * IsSubmittedOrAccepted from the selected claim status. Each change to submit-related state goes
 * through the overridable SubmitStateChanged. Connectivity changes call the toolbar callback that
 * the view supplies.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.ViewModels.Details;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Services;
using static Lightning.MAUI.Core.ViewModels.Details.IClaimDetailsViewModel;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace Lightning.MAUI.Core.ViewModels
{
    /// <summary>
    /// Generic variant that adds a Prepare hook taking a typed parameter.
    /// </summary>
    public abstract class BaseClaimDetailsPageViewModel<TParameter> : BaseClaimDetailsPageViewModel
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class BaseClaimDetailsPageViewModel : SubmittablePageViewModelBase, IClaimDetailsViewModel
    {
        private IClaimsService _ClaimsService;
        private bool _CanEmail;

        public bool CanEmail
        {
            get => _CanEmail;
            set => SetProperty(ref _CanEmail, value);
        }

        protected IAppSettingsService AppSettingsService => ServiceProvider.GetService<IAppSettingsService>();
        protected IAppLauncherService AppLauncherService => ServiceProvider.GetService<IAppLauncherService>();

        public IClaimsService ClaimsService
        {
            get => _ClaimsService;
            protected set
            {
                // SetProperty returns true only when the value differs, so the hook runs once per
                // real change. Because the base constructor assigns this property, a subclass
                // override of OnClaimServiceSet runs before that subclass's constructor body.
                if (SetProperty(ref _ClaimsService, value))
                    OnClaimServiceSet();
            }
        }
        
        private bool _IsSubmittedOrAccepted;
        public bool IsSubmittedOrAccepted
        {
            get => _IsSubmittedOrAccepted;
            set
            {
                // Compared by hand so that SubmitStateChanged fires only on an actual change,
                // never on a repeated assignment of the same value.
                if (_IsSubmittedOrAccepted != value)
                {
                    _IsSubmittedOrAccepted = value;
                    SubmitStateChanged();
                }
            }
        }

        /// <summary>
        /// The view sets this callback. Only subclasses can read it, and OnConnectivityChanged
        /// calls it if it is non-null.
        /// </summary>
        public Action UpdateToolbarAction { protected get; set; }

        public virtual ObservableCollection<MenuItem> ClaimHeaderOptions
        {
            // Each read builds a new collection holding the call-insured and navigate items, so
            // callers never share one instance.
            get =>
            [
                _MenuItemFactory.CallInsuredMenuItem,
                _MenuItemFactory.NavigateMenuItem,
            ];
        }

        public virtual string DetailsCommandText => AppResources.TapForClaimDetails;
        /// <summary>
        /// A new command is created on every access of this property.
        /// </summary>
        public AsyncRelayCommand DetailsCommand => new(OnDetailsSelected);

        public BaseClaimDetailsPageViewModel()
        {
            ClaimsService = ServiceProvider.GetService<IClaimsService>();
        }

        protected virtual Task OnDetailsSelected() => NavigationService.GoToAsync(Routes.ClaimDetailsPage, true);

        protected virtual void OnClaimServiceSet()
        {
        }

        public override ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>()
        {
            _MenuItemFactory.CaptureTneMenuItem,
            _MenuItemFactory.GalleryMenuItem,
        };

        public override Task Initialize()
        {
            try
            {
                // If the user service or its user is missing, the role falls back to UserTypes.CW.
                // Only the ODA role turns email off, so a missing user gives CanEmail true.
                var roleCode = ServiceProvider.GetService<IUserService>()?.User?.RoleCode ?? UserTypes.CW;
                CanEmail = roleCode != UserTypes.ODA;
                Log($"RoleCode: {roleCode}, CanEmail: {CanEmail}", nameof(Initialize));
            }
            catch(Exception ex)
            {
                // The exception goes to SendException and is not rethrown, so base.Initialize
                // below still runs.
                SendException(ex, nameof(Initialize));
            }

            return base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Subscribed here and removed in ViewDisappearing, so updates refresh submit state
            // only while the page is showing.
            ClaimsService.SelectedClaimUpdated += ClaimsServiceOnSelectedClaimUpdated;
            SubmitStateChanged();
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // True only for FieldReportComplete or Accepted. With a null ClaimsService the pattern
            // fails and the value is false. For example, Accepted after an earlier false sets it
            // to true, and the setter then calls SubmitStateChanged.
            IsSubmittedOrAccepted = ClaimsService?.SelectedClaimStatus is Core.Shared.Models.ClaimStatusId.FieldReportComplete or Core.Shared.Models.ClaimStatusId.Accepted;
            Log($"Selected claim status: {ClaimsService?.SelectedClaimStatus}");
        }
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            ClaimsService.SelectedClaimUpdated -= ClaimsServiceOnSelectedClaimUpdated;
        }

        protected virtual void SubmitStateChanged()
        {
            // Raises change notification for IsSubmittedOrAccepted through the base helper, which
            // also updates submit status.
            OnPropertyChangedUpdateSubmitStatus(nameof(IsSubmittedOrAccepted));
        }

        protected override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();
            UpdateToolbarAction?.Invoke();
        }

        /// <summary>
        /// The event arguments are ignored; any update to the selected claim simply re-runs the
        /// submit-state refresh.
        /// </summary>
        private void ClaimsServiceOnSelectedClaimUpdated(object sender, ClaimChangedEventArgs e)
        {
            SubmitStateChanged();
        }
    }
}
