/*
 * A common page base that finds, resolves and attaches a view model by naming convention during
 * construction. The constructor gets the logger and Sentry service from the app service provider.
 * SetViewModel then maps the page type to a view model type, resolves it, makes it the
 * BindingContext, initializes it and calls OnViewModelSet, which derived pages extend.
 * OnViewModelSet builds toolbar items from the view model's menu options, binds the title and
 * hands Cleanup to the view model. Appearing and disappearing are forwarded to the view model, and
 * the hardware back button is consumed by default.
 */
using System.Linq;
using Microsoft.Maui.Controls;
using Lightning.MAUI.Core;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Plugins.Analytics.Sentry;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.Details;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;

namespace Lightning.MAUI.UI.Pages;

public abstract class BasePage : ContentPage
{
    private BasePageViewModel _baseViewModel;

    private readonly object _forToolBarUpdates = new ();

    protected BasePage()
    {
        ServiceProvider = App.ServiceProvider.GetService<IServiceProvider>();
        Logger = ServiceProvider.GetService<ILogger<BasePage>>();
        Sentry = ServiceProvider.GetService<ISentryService>();

        // Any construction failure, including a view model that can't be found or resolved, is
        // reported to Sentry and rethrown.
        try
        {
            Logger.LogInformation("BasePage - Constructor");

            Padding = 0;

            // A placeholder title from the type name; the PageTitle binding set in OnViewModelSet
            // replaces it.
            if (string.IsNullOrWhiteSpace(Title))
                Title = GetType().Name;

            NavigationPage.SetBackButtonTitle(this, string.Empty);

            this.SetBinding(IsBusyProperty, nameof(BasePageViewModel.IsBusy));

            SetViewModel();
        }
        catch (Exception exception)
        {
            Sentry.RecordException(exception, "Base Page - Constructor");
            throw;
        }
    }

    private void SetViewModel()
    {
        // For example, Lightning.MAUI.UI.Pages.Details.FooPage maps first to
        // Lightning.MAUI.Core.ViewModels.Details.FooPageViewModel.
        Type _pageType = GetType();
        string _viewModelName = $"{_pageType.Name}ViewModel";

        // Use string so Namespace not explicitly required to be directly referenced (thus breaking things if namespaces are changed in the future)
        Type _foundType = Type.GetType($"{_pageType.Namespace.Replace("UI.Pages", $"{nameof(Core)}.{nameof(Core.ViewModels)}")}.{_viewModelName}");

        if (_foundType is null)
        {
            // The fallback swaps Page for ViewModel, so FooPage becomes FooViewModel; every
            // occurrence of Page in the name is replaced.
            _viewModelName = _pageType.Name.Replace("Page", "ViewModel");
            _foundType = Type.GetType($"{_pageType.Namespace.Replace("UI.Pages", $"{nameof(Core)}.{nameof(Core.ViewModels)}")}.{_viewModelName}");
        }

        if (_foundType is not null)
        {
            // Finding the type is not enough: it must also be registered with the service
            // provider, or construction fails.
            object resolved = ServiceProvider.GetService(_foundType);

            if (resolved == null)
            {
                Logger.LogError($"ViewModel of type '{_foundType.FullName}' could not be resolved.");
                throw new InvalidOperationException($"ViewModel '{_viewModelName}' not found for Page '{_pageType.Name}'");
            }

            Core.ViewModels.Details.ClaimDetailsPageViewModel _claimDetailsPageViewModel = ServiceProvider.GetService(typeof(ClaimDetailsPageViewModel)) as ClaimDetailsPageViewModel;
            _baseViewModel = (BasePageViewModel)resolved;
            // BindingContext is set before Initialize and OnViewModelSet, so the toolbar and
            // bindings built there see the view model.
            BindingContext = resolved;
            _baseViewModel?.Initialize();
            OnViewModelSet();
            return;
        }

        throw new InvalidOperationException($"ViewModel '{_viewModelName}' not found for Page '{_pageType.Name}'");
    }

    public static readonly BindableProperty TopInfoMessageTypeProperty =
        BindableProperty.Create(nameof(TopInfoMessageType), typeof(TopInfoMessageType), typeof(BasePage), TopInfoMessageType.Empty);

    /// <summary>
    /// Info message state of the page, bound from its view model.
    /// </summary>
    public TopInfoMessageType TopInfoMessageType
    {
        get => (TopInfoMessageType)GetValue(TopInfoMessageTypeProperty);
        set => SetValue(TopInfoMessageTypeProperty, value);
    }

    /// <summary>
    /// Whether navigation to and from this page is animated.
    /// </summary>
    public bool IsAnimated { get; set; } = true;

    /// <summary>
    /// The view model set from the page type name.
    /// </summary>
    protected BasePageViewModel ViewModel => _baseViewModel;

    protected IServiceProvider ServiceProvider { get; set; }

    protected ILogger<BasePage> Logger { get; set; }

    protected ISentryService Sentry { get; set; }

    protected virtual void OnViewModelSet()
    {
        UpdateToolbar();

        this.SetBinding(TitleProperty, nameof(BasePageViewModel.PageTitle));
        if (BindingContext == null) return;

        ((IBasePageViewModel)BindingContext).CleanupAction = Cleanup;
    }

    private void UpdateToolbar()
    {
        lock (_forToolBarUpdates)
        {
            // Cleared first so each call rebuilds the toolbar from scratch; the lock keeps
            // concurrent rebuilds from interleaving.
            ToolbarItems.Clear();

            if (BindingContext == null)
                return;

            foreach (MenuItem menuOption in ((IBasePageViewModel)BindingContext).MenuOptions.OrderBy(x => x.SortOrder))
            {
                // Options are added in SortOrder order. An option is skipped when its
                // IconImageSource matches the ToString of an icon already added in this pass, so
                // the first of any duplicates wins.
                ToolbarItem existingToolBarItem = ToolbarItems.FirstOrDefault(t => t.IconImageSource != null && t.IconImageSource.ToString().Equals(menuOption.IconImageSource, StringComparison.InvariantCulture));

                if (existingToolBarItem == null)
                {
                    existingToolBarItem = new ToolbarItem
                    {
                        Text = menuOption.Text,
                        Priority = menuOption.SortOrder,
                        AutomationId = $"nav_btn_{menuOption.IconName}"
                    };

                    // These bindings use the menu option itself as their source, so later changes
                    // to its enabled state, icon or command reach the toolbar item.
                    existingToolBarItem.SetBinding(Microsoft.Maui.Controls.MenuItem.IsEnabledProperty, new Binding("IsEnabled", BindingMode.OneWay, source: menuOption));
                    existingToolBarItem.SetBinding(Microsoft.Maui.Controls.MenuItem.IconImageSourceProperty, new Binding("IconImageSource", source: menuOption));
                    existingToolBarItem.SetBinding(Microsoft.Maui.Controls.MenuItem.CommandProperty, new Binding("Command", source: menuOption));

                    ToolbarItems.Add(existingToolBarItem);
                }
            }
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back button, so these pages don't navigate back by
        // it unless a subclass overrides this.
        return true;
    }

    protected virtual void Cleanup()
    {
    }

    /// <summary>
    /// Puts the page back to its starting state; pages override it.
    /// </summary>
    protected virtual void ResetState()
    {
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Relies on the constructor having set a view model; construction throws otherwise.
        _baseViewModel.ViewAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _baseViewModel.ViewDisappearing();
    }
}
